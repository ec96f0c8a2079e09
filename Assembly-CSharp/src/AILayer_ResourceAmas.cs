/*
 * Owns the empire's resource-evaluation AMAS. Initialize creates it for the major-empire player
 * and registers a CreateLocalNeeds pass that runs it each time the pass fires, while Load and
 * Release pass through to it. Other entities call GetCityAgentGroup to find the agent group tied
 * to a city and ApplyAgentModifier to load curves into that group's agents.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.AI.Amas;

public class AILayer_ResourceAmas : AILayer
{
    public AILayer_ResourceAmas()
    {
    }

    public ResourceEvaluationAmas ResourceEvaluationAmas { get; private set; }

    public Cyrotor.Unity.AI.Amas.Amas Amas
    {
        get
        {
            // This is null before Initialize and after Release.
            return (this.ResourceEvaluationAmas == null) ? null : this.ResourceEvaluationAmas.AMAS;
        }
    }

    protected Empire Empire
    {
        get { return (this.AIEntity == null) ? null : this.AIEntity.Empire; }
    }

    public void ApplyAgentModifier(AgentGroup agentGroup, AgentModifier[] agentModifierList)
    {
        // For each modifier, every path definition picks validated agents under the group, and
        // each of those agents loads the modifier's curve; a null result from a path is skipped.
        for (int i = 0; i < agentModifierList.Length; i++)
        {
            AgentGroupPathDefinition[] agentGroupPathDefinitions = agentModifierList[i].AgentGroupPathDefinition;
            for (int j = 0; j < agentGroupPathDefinitions.Length; j++)
            {
                Agent[] validatedAgents = agentGroupPathDefinitions[j].Path.GetValidatedAgent(agentGroup, agentGroupPathDefinitions[j].AgentReference);
                if (validatedAgents != null)
                {
                    for (int k = 0; k < validatedAgents.Length; k++)
                    {
                        Agent agent = validatedAgents[k];
                        agent.LoadCurve(agentModifierList[i].CurveReference);
                    }
                }
            }
        }
    }

    public AgentGroup GetCityAgentGroup(City city)
    {
        Cyrotor.Unity.AI.Amas.Amas amas = this.Amas;
        if (amas == null)
        {
            return null;
        }
        // Groups are matched by the GUID of their context object, and groups whose context is not
        // a game entity never match; callers treat a null result as no group.
        return amas.Children.Find((AgentGroup agentGroup) => agentGroup.ContextObject is IGameEntity && (agentGroup.ContextObject as IGameEntity).GUID == city.GUID);
    }

    public override IEnumerator Initialize(AIEntity aiEntity)
    {
        yield return base.Initialize(aiEntity);
        if (aiEntity == null)
        {
            // The null check comes after base.Initialize has already run with the argument.
            throw new ArgumentNullException("aiEntity");
        }

        // The as-cast passes null when the AI player is not a major empire.
        this.ResourceEvaluationAmas = new ResourceEvaluationAmas((aiEntity.AIPlayer as AIPlayer_MajorEmpire));
        yield return this.ResourceEvaluationAmas.Initialize();
        // The pass is registered only after the AMAS has finished initializing, so the pass never
        // runs an uninitialized one.
        this.AIEntity.RegisterPass(AIEntity.Passes.CreateLocalNeeds.ToString(), "AILayer_ResourceAmas_CreateLocalNeedsPass", CreateLocalNeeds);
    }

    public override IEnumerator Load()
    {
        yield return base.Load();
        yield return this.ResourceEvaluationAmas.Load();
    }

    public override void Release()
    {
        base.Release();
        this.ResourceEvaluationAmas.Release();
        this.ResourceEvaluationAmas = null;
    }

    protected override void CreateLocalNeeds(StaticString context, StaticString pass)
    {
        base.CreateLocalNeeds(context, pass);
        // The AMAS runs once per CreateLocalNeeds pass, after the base layer's own work.
        this.ResourceEvaluationAmas.Run();
    }
}
