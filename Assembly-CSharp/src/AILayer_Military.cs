/*
 * Creates passive defense commanders for an AI empire while the war layer reports no war in
 * progress. Initialize registers the need passes, and GenerateNewCommander delegates to
 * HandlePassiveDefense. That method adds an AICommander_Defense for each city region no owned
 * defense commander targets.
 */
using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;

public class AILayer_Military : AILayerCommanderController, IXmlSerializable
{
	public AILayer_Military()
	{
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
	}

	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		IEnumerator enumerator = base.Initialize(aiEntity);
		// The base initializer finishes before this layer registers its passes.
		yield return enumerator;
		this.AIEntity.RegisterPass(AIEntity.Passes.CreateLocalNeeds.ToString(), "AILayer_Military_CreateLocalNeedsPass", new AIEntity.AIAction(this.CreateLocalNeeds), new StaticString[0]);
		this.AIEntity.RegisterPass(AIEntity.Passes.ExecuteNeeds.ToString(), "AILayer_Military_ExecuteNeedsPass", new AIEntity.AIAction(this.ExecuteNeeds), new StaticString[0]);
		yield break;
	}

	public override IEnumerator Load()
	{
		IEnumerator enumerator = base.Load();
		yield return enumerator;
	}

	public override void Release()
	{
		base.Release();
	}

	protected override void CreateLocalNeeds(StaticString context, StaticString pass)
	{
		base.CreateLocalNeeds(context, pass);
	}

	protected override void GenerateNewCommander()
	{
		AILayer_War layer = this.AIEntity.GetLayer<AILayer_War>();
		// While a war is in progress, no defense commander is created here.
		if (!layer.IsWarInProgres())
		{
			this.HandlePassiveDefense();
		}
	}

	private void HandlePassiveDefense()
	{
		AILayer_Strategy layer = this.AIEntity.GetLayer<AILayer_Strategy>();
		DepartmentOfTheInterior agency = this.AIEntity.Empire.GetAgency<DepartmentOfTheInterior>();
		// Defense is skipped with no city, or with exactly one city that nobody besieges. Two or
		// more cities, or a single besieged city, get commanders.
		if (agency.Cities.Count < 1 || agency.Cities.Count == 1 && agency.Cities[0].BesiegingEmpire == null)
		{
			return;
		}
		for (int i = 0; i < agency.Cities.Count; i++)
		{
			// Regions already covered are skipped, so repeated calls add no duplicate commander.
			if (!this.IsCommanderDefenseAssociatedToRegion(agency.Cities[i].Region))
			{
				AICommander_Defense aICommanderDefense = new AICommander_Defense()
				{
					AIPlayer = this.AIEntity.AIPlayer,
					Empire = this.AIEntity.Empire,
                    RegionTarget = agency.Cities[i].Region
				};
				base.AddCommander(aICommanderDefense, false);
			}
		}
	}

	/// <summary>
	/// Each owned commander is cast to AICommander_Defense and compared by target region.
	/// </summary>
	private bool IsCommanderDefenseAssociatedToRegion(Region regionCandidate)
	{
		for (int i = 0; i < base.AICommanders.Count; i++)
		{
			if ((base.AICommanders[i] as AICommander_Defense).RegionTarget == regionCandidate)
			{
				return true;
			}
		}
		return false;
	}
}
