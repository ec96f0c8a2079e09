/*
 * Wraps one Amas, built from the "ResourceEvaluationAmas" agent group definition, for a major
 * empire and keeps one "CityAgentGroup" child agent per city of the empire's interior department.
 * The constructor seeds a child for every city the empire already has, then subscribes to city
 * collection changes. Each change adds or removes a child and reinitialises and reloads the whole
 * Amas synchronously. Callers drive it through Initialize, Load and Run, and Release unsubscribes
 * from city changes and drops the player.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Localization;
using System.ComponentModel;
using System.Collections;
using Cyrotor.Unity.Gui;
using System.Collections.Generic;
using Cyrotor.Utilities.Maps;
using Cyrotor.Unity;

public class ResourceEvaluationAmas
{
	public ResourceEvaluationAmas(AIPlayer_MajorEmpire player)
	{
		if (player == null)
			throw new ArgumentNullException("player");

		this.AIPlayer = player;

		IDatabase<AgentGroupDefinition> agentGroupDefinitionDatabase = Databases.GetDatabase<AgentGroupDefinition>();

		AgentGroupDefinition resourceEvaluationAgentGroupDefinition;
		// If a definition is missing or is not an AmasDefinition, construction stops here, and
		// amas or the city definition stays null.
		if (!agentGroupDefinitionDatabase.TryGetValue("ResourceEvaluationAmas", out resourceEvaluationAgentGroupDefinition))
			return;

		AmasDefinition resourceEvaluationAgentGroupAmasDefinition = resourceEvaluationAgentGroupDefinition as AmasDefinition;
		if (resourceEvaluationAgentGroupAmasDefinition == null)
			return;

		this.amas = new Amas(resourceEvaluationAgentGroupAmasDefinition, player);

		AgentGroupDefinition cityAgentsGroupDefinition;
		if (!agentGroupDefinitionDatabase.TryGetValue("CityAgentGroup", out cityAgentsGroupDefinition))
			return;

		this.cityAgentsGroupDefinition = cityAgentsGroupDefinition;

		this.departmentOfTheInterior = this.AIPlayer.MajorEmpire.GetAgency<DepartmentOfTheInterior>();

		// Replaying existing cities as Add events gives them the same child setup and
		// reinitialisation as cities gained later.
		foreach (City city in this.departmentOfTheInterior.Cities)
			this.DepartmentOfTheInterior_CitiesCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, city));

		this.departmentOfTheInterior.CitiesCollectionChanged += this.DepartmentOfTheInterior_CitiesCollectionChanged;
	}

	~ResourceEvaluationAmas()
	{
	}

	public Amas AMAS
	{
		get
		{
			return this.amas;
		}
	}

	public AIPlayer_MajorEmpire AIPlayer { get; private set; }

	public System.Collections.IEnumerator Initialize()
	{
		// A constructor that returned early leaves amas null, and then this yields nothing.
		if (this.amas == null)
			yield break;

		yield return this.amas.Initialize();
	}

	public System.Collections.IEnumerator Load()
	{
		if (this.amas == null)
			yield break;

		yield return this.amas.Load();
	}

	public void Release()
	{
		if (this.amas != null)
			this.amas.Release();
		if (this.cityAgentsGroupDefinition != null)
			this.cityAgentsGroupDefinition.Release();

		if (this.departmentOfTheInterior != null)
		{
			this.departmentOfTheInterior.CitiesCollectionChanged -= this.DepartmentOfTheInterior_CitiesCollectionChanged;
			this.departmentOfTheInterior = null;
		}

		this.AIPlayer = null;
	}

	public void Run()
	{
		if (this.amas == null)
			return;

		this.amas.Reset();
		this.amas.Run();
	}

	private void DepartmentOfTheInterior_CitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		switch (e.Action)
		{
			case CollectionChangeAction.Add:
				this.amas.AddChild(this.cityAgentsGroupDefinition, e.Element);
				break;

			case CollectionChangeAction.Remove:
				this.amas.RemoveChild(e.Element);
				break;

			// Refresh changes no children but still falls through to the reinitialise and reload
			// below.
			case CollectionChangeAction.Refresh:
				break;
		}

		// RunUntilIsFinished drives each coroutine to completion in place, so Initialize finishes
		// before Load starts and both finish before the handler returns.
		Cyrotor.Coroutine coroutine = new Cyrotor.Unity.UnityCoroutine(this.amas.Initialize());
		coroutine.RunUntilIsFinished();

		coroutine = new Cyrotor.Unity.UnityCoroutine(this.amas.Load());
		coroutine.RunUntilIsFinished();
	}

	private readonly Amas amas;
	private readonly AgentGroupDefinition cityAgentsGroupDefinition;
	private DepartmentOfTheInterior departmentOfTheInterior;
}
