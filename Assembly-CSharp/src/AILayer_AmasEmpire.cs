/*
 * Turns agent criticities from the resource AMAS into research weights and publishes them on the
 * blackboard on each local-needs pass. Initialize finds the AMAS entity's resource layer, sizes
 * researchWeight to the five ResearchAgentNames and posts an AmasEmpireDataMessage whose ID it
 * keeps. The first two weights average per-city agents' maximum criticity intensity, and the rest
 * read empire-level agents. ChangeAIStrategicPlan applies the plan's default agent modifiers to
 * that same empire agent group.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public class AILayer_AmasEmpire : AILayer
{
	/// <summary>
	/// Order matters: indices 0 and 1 are read from each city's agent group, and index 2 onward
	/// from the empire-wide group.
	/// </summary>
	public static StaticString[] ResearchAgentNames = new StaticString[]
	{
		"PopulationReferenceTurnCount",
		"IndustryReferenceTurnCount",
		"TechnologyReferenceTurnCount",
		"MoneyReferenceRatio",
		"PrestigeReferenceRatio"
	};
	
	private AIEntity_Empire aiEmpire;
	private float[] researchWeight;
	private AILayer_ResourceAmas aiLayerResourceAmas;
	
	public ulong AmasEmpireDataMessageID
	{
        get; private set;
	}
	
	protected Empire Empire
	{
		get
		{
			if(base.AIEntity == null)
			{
				return null;
			}
			return base.AIEntity.Empire;
		}
	}
	
	public void ChangeAIStrategicPlan(AIStrategicPlan strategicPlan)
	{
		if(strategicPlan == null)
		{
			throw new ArgumentNullException("strategicPlan");
		}
		AgentGroup amas = this.aiLayerResourceAmas.Amas;
		if(amas == null)
		{
			return;
		}
		AILayer_Strategy layer = this.aiEmpire.GetLayer<AILayer_Strategy>();
		// If no group carries the default name, null is passed on; if several match, the last one
		// wins.
		AgentModifier[] defaultAgentModifier = null;
		if(strategicPlan.Definition.AgentModifierGroups != null)
		{
			for(int i = 0; i < strategicPlan.Definition.AgentModifierGroups.Length; i++)
			{
				AgentModifierGroupDefinition agentModifierGroupDefinition = strategicPlan.Definition.AgentModifierGroups[i];
				if(agentModifierGroupDefinition.Name == AILayer_Strategy.DefaultAgentModifier)
				{
					defaultAgentModifier = agentModifierGroupDefinition.AgentModifiers;
				}
			}
		}
		this.aiLayerResourceAmas.ApplyAgentModifier(amas, defaultAgentModifier);
	}

    // Constructors
    public AILayer_AmasEmpire ()
    {
    }

	// Methods

	public override IEnumerator Initialize(AIEntity aiEntity)
	{
        yield return base.Initialize(aiEntity);
        this.aiEmpire = (aiEntity as AIEntity_Empire);
        AIEntity entity = this.AIEntity.AIPlayer.GetEntity<AIEntity_Amas>();
        this.aiLayerResourceAmas = entity.GetLayer<AILayer_ResourceAmas>();
        this.AIEntity.RegisterPass(AIEntity.Passes.CreateLocalNeeds.ToString(), "LayerAmasEmpire_CreateLocalNeedsPass", new AIEntity.AIAction(this.CreateLocalNeeds), new StaticString[0]);
        this.researchWeight = new float[AILayer_AmasEmpire.ResearchAgentNames.Length];
        this.AmasEmpireDataMessageID = this.AIEntity.AIPlayer.Blackboard.AddMessage(new AmasEmpireDataMessage());
		yield break;
	}
	
	public override void Release()
	{
		base.Release();
        this.researchWeight = null;
        this.aiEmpire = null;
		this.aiLayerResourceAmas = null;
	}
	
	protected override void CreateLocalNeeds(StaticString context, StaticString pass)
	{
		base.CreateLocalNeeds(context, pass);
        AgentGroup amas = this.aiLayerResourceAmas.Amas;
        if(amas != null)
        {
            DepartmentOfTheInterior doi = Empire.GetAgency<DepartmentOfTheInterior>();
            float firstAgentIntensity = 0f;
            float secondAgentIntensity = 0f;
            // A city lacking an agent or an agent group adds 0 but still counts in the divisor. For
            // example, intensities 0.8 and missing across two cities give a weight of 0.4.
            for(int i = 0; i < doi.Cities.Count; i++)
            {
                AgentGroup group = this.aiLayerResourceAmas.GetCityAgentGroup(doi.Cities[i]);
                if(group == null)
                {
                    continue;
                }
                StaticString key = AILayer_AmasEmpire.ResearchAgentNames[0];
                Agent agent = group.GetAgent(key);
                if(agent != null)
                {
                    firstAgentIntensity += agent.CriticityMax.Intensity;
                }
                key = AILayer_AmasEmpire.ResearchAgentNames[1];
                agent = group.GetAgent(key);
                if(agent != null)
                {
                    secondAgentIntensity += agent.CriticityMax.Intensity;
                }
            }
            this.researchWeight[0] = firstAgentIntensity / (float)Math.Max(1, doi.Cities.Count);
            this.researchWeight[1] = secondAgentIntensity / (float)Math.Max(1, doi.Cities.Count);
            // A missing empire-level agent sets its weight to 0 rather than keeping last pass's
            // value.
            for(int j = 2; j < AILayer_AmasEmpire.ResearchAgentNames.Length; j++)
            {
                StaticString key = AILayer_AmasEmpire.ResearchAgentNames[j];
                Agent agent = amas.GetAgent(key);
                if(agent == null)
                {
                    this.researchWeight[j] = 0f;
                }
                else
                {
                    this.researchWeight[j] = agent.CriticityMax.Intensity;
                }
            }
        }

        // The message is added again if the blackboard no longer returns it, and the stored ID is
        // updated. When amas is null the weights from the previous pass are republished unchanged.
        AmasEmpireDataMessage message = this.AIEntity.AIPlayer.Blackboard.GetMessage(this.AmasEmpireDataMessageID) as AmasEmpireDataMessage;
        if(message == null)
        {
            message = new AmasEmpireDataMessage();
            this.AmasEmpireDataMessageID = this.AIEntity.AIPlayer.Blackboard.AddMessage(message);
        }
        message.TimeOut = 1;
        // The array reference is assigned, so later writes to researchWeight are visible through
        // this message.
        message.ResearchWeights = this.researchWeight;
	}
}
