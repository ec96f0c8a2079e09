/*
 * Builds a diplomacy evaluation for this AI's empire over every major empire when the layer
 * initializes, then reruns it on each local-needs planning pass. The evaluation's Amas holds one
 * child agent group per empire. GetAgentGroupForEmpire finds a rival's group, and
 * ApplyAgentModifier reloads curves on agents under that group. Initialize must finish before the
 * pass fires or the lookups return anything, and Release clears the evaluation so that Amas
 * returns null again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

using UnityEngine;

public class AILayer_DiplomacyAmas : AILayer
{
    public AILayer_DiplomacyAmas()
    {
    }

    public DiplomacyEvaluationAmas DiplomacyEvaluationAmas { get; private set; }

    public Amas Amas
    {
        // Returns null before Initialize has created the evaluation and after Release has cleared
        // it, so callers must handle null.
        get
        {
            if (this.DiplomacyEvaluationAmas == null)
                return null;
            return this.DiplomacyEvaluationAmas.AMAS;
        }
    }

    protected Empire Empire
    {
        get
        {
            if (this.AIEntity == null)
                return null;
            return this.AIEntity.Empire;
        }
    }

    /// <summary>
    /// For each modifier, every path definition resolves agents under the given group, and each
    /// agent it finds loads that modifier's curve. A path that resolves to null is skipped. When
    /// several modifiers reach the same agent, they load their curves in array order.
    /// </summary>
    public void ApplyAgentModifier(AgentGroup agentGroup, AgentModifier[] agentModifierList)
    {
        for (int agentModifierIndex = 0; agentModifierIndex < agentModifierList.Length; agentModifierIndex++)
        {
            var listAgentGroupPathDefinition = agentModifierList[agentModifierIndex].AgentGroupPathDefinition;
            for (var itr = 0; itr < listAgentGroupPathDefinition.Length; itr++)
            {
                var foundAgentArray = listAgentGroupPathDefinition[itr].Path.GetValidatedAgent(agentGroup, listAgentGroupPathDefinition[itr].AgentReference);
                if (foundAgentArray != null)
                {
                    for (int agentIndex = 0; agentIndex < foundAgentArray.Length; agentIndex++)
                    {
                        var agent = foundAgentArray[agentIndex];
                        agent.LoadCurve(agentModifierList[agentModifierIndex].CurveReference);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Matches on the empire's Index rather than on the object reference. The result is null when
    /// no evaluation exists or when no child group's context is that empire.
    /// </summary>
    public AgentGroup GetAgentGroupForEmpire(Empire otherEmpire)
    {
        var amas = this.Amas;
        if (amas == null)
            return null;
        return amas.Children.Find((agentGroup) => { return (agentGroup.ContextObject is Empire) && ((agentGroup.ContextObject as Empire).Index == otherEmpire.Index); });
    }

    public override IEnumerator Initialize(AIEntity aiEntity)
    {
        yield return base.Initialize(aiEntity);

        // Vérifications.
        if (aiEntity == null) { throw new ArgumentNullException("aiEntity"); }

        // Initialisation.
        IGameService gameService = Services.GetService<IGameService>();
        Game game = gameService.Game as Game;
        // Only major empires get an agent group, so lookups for minor empires return null.
        Empire[] majorEmpires = Array.FindAll<Empire>(game.Empires, (empire) => { return empire is MajorEmpire; });
        this.DiplomacyEvaluationAmas = new DiplomacyEvaluationAmas(aiEntity.AIPlayer as AIPlayer_MajorEmpire, majorEmpires);
        // Waiting on the evaluation's own initialization here means it is fully built before the
        // pass below is registered.
        yield return this.DiplomacyEvaluationAmas.Initialize();

        // Registered last, so the planning pass cannot trigger Run through this registration
        // before the evaluation exists.
        this.AIEntity.RegisterPass(AIEntity.Passes.CreateLocalNeeds.ToString(), "AILayer_DiplomacyAmas_CreateLocalNeedsPass", this.CreateLocalNeeds);
    }

    public override void Release()
    {
        base.Release();
        this.DiplomacyEvaluationAmas.Release();
        this.DiplomacyEvaluationAmas = null;
    }

    protected override void CreateLocalNeeds(StaticString context, StaticString pass)
    {
        base.CreateLocalNeeds(context, pass);
        // Runs the whole evaluation again on every local-needs pass, after the base layer's own
        // work.
        this.DiplomacyEvaluationAmas.Run();
    }
}
