/*
 * Runs for each city's AI entity to decide when to queue another district extension. Initialize
 * resolves the helpers and departments and finds the district improvement element, then registers
 * three passes. The work happens in CreateLocalNeeds, which bails out early if the element is
 * already queued, the city is unhappy, too few turns have passed, or prerequisites or instant
 * costs fail. Otherwise it scores candidate positions through the decision maker, whose callbacks
 * read the expansionModifiers field. It then posts or refreshes one building-production request
 * for the city.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

public class AILayer_Expansion : AILayer
{
	/// <summary>
	/// Initialize matches this name against the available elements, so changing it before
	/// Initialize changes which element is chosen.
	/// </summary>
	public static Cyrotor.StaticString DistrictImprovement = "DistrictImprovement1";
	private AIEntity_City aiEntityCity;
	private IWorldPositionEvaluationAIHelper worldPositionEvaluationAIHelper;
	private DecisionMaker<WorldPositionScore> decisionMaker;
	private DepartmentOfIndustry departmentOfIndustry;
	private DepartmentOfTheTreasury departmentOfTheTreasury;
	/// <summary>
	/// Null if no available element in the category has the matching name. Set in Initialize and
	/// cleared in Release.
	/// </summary>
	private DepartmentOfIndustry.ConstructibleElement expansionConstructibleElement;
	/// <summary>
	/// Reloaded before each position evaluation and read by DecisionParameterContextModifier.
	/// </summary>
	private AIParameter.AIModifier[] expansionModifiers;

	protected Empire Empire
	{
		get
		{
			return this.aiEntityCity.Empire;
		}
	}

	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		// The as-cast gives null for any entity that is not AIEntity_City, so this layer must be
		// attached to a city entity.
		this.aiEntityCity = (aiEntity as AIEntity_City);
		this.worldPositionEvaluationAIHelper = AIScheduler.Services.GetService<IWorldPositionEvaluationAIHelper>();
		this.decisionMaker = new DecisionMaker<WorldPositionScore>(this.worldPositionEvaluationAIHelper, this.aiEntityCity.City.SimulationObject, new Func<WorldPositionScore, Cyrotor.StaticString, float>(this.DecisionParameterContextModifier), new Func<WorldPositionScore, float, float>(this.DecisionScoreTransferFunction));
		this.departmentOfIndustry = this.aiEntityCity.City.Empire.GetAgency<DepartmentOfIndustry>();
		this.departmentOfTheTreasury = this.Empire.GetAgency<DepartmentOfTheTreasury>();
		DepartmentOfIndustry.ConstructibleElement[] constructibleElements = ((IConstructibleElementDatabase)this.departmentOfIndustry).GetAvailableConstructibleElements(new Cyrotor.StaticString[]
		{
			DistrictImprovementDefinition.ReadOnlyCategory
		});
		// Array.Find returns null when no element matches.
		this.expansionConstructibleElement = Array.Find<DepartmentOfIndustry.ConstructibleElement>(constructibleElements, (DepartmentOfIndustry.ConstructibleElement element) => element.Name == AILayer_Expansion.DistrictImprovement);
		yield return base.Initialize(aiEntity);
		// Passes are registered only after base initialization has finished. Of the three
		// handlers, only CreateLocalNeeds is overridden here.
		this.AIEntity.RegisterPass(AIEntity.Passes.CreateLocalNeeds.ToString(), "LayerExpansion_CreateLocalNeedsPass", new AIEntity.AIAction(this.CreateLocalNeeds), new Cyrotor.StaticString[0]);
		this.AIEntity.RegisterPass(AIEntity.Passes.EvaluateNeeds.ToString(), "LayerExpansion_EvaluateNeedsPass", new AIEntity.AIAction(this.EvaluateNeeds), new Cyrotor.StaticString[0]);
		this.AIEntity.RegisterPass(AIEntity.Passes.ExecuteNeeds.ToString(), "LayerExpansion_ExecuteNeedsPass", new AIEntity.AIAction(this.ExecuteNeeds), new Cyrotor.StaticString[0]);
		yield break;
	}

	public override void Release()
	{
		base.Release();
		this.aiEntityCity = null;
		this.worldPositionEvaluationAIHelper = null;
		this.decisionMaker = null;
		this.departmentOfIndustry = null;
		this.departmentOfTheTreasury = null;
		this.expansionConstructibleElement = null;
	}

    protected override void CreateLocalNeeds(Cyrotor.StaticString context, Cyrotor.StaticString pass)
    {
        base.CreateLocalNeeds(context, pass);

        ConstructionQueue constructionQueue = this.departmentOfIndustry.GetConstructionQueue(this.aiEntityCity.City);
        // No new request is made while an extension is already in this city's queue.
        if (constructionQueue != null && constructionQueue.Length > 0 && constructionQueue.Contains(this.expansionConstructibleElement))
        {
            return;
        }

        var entityInfoAIHelper = AIScheduler.Services.GetService<IEntityInfoAIHelper>();
        if (entityInfoAIHelper.IsCityInApprovalStatus(this.AIEntity.Empire, this.aiEntityCity.City, (Cyrotor.StaticString)"ApprovalStatusTagCityUnhappy"))
        {
            return;
        }

        // Keeps only messages whose CityGuid is this city, so the lookup below finds this city's
        // existing request.
        List<EvaluableMessage_BuildingProduction> messagesFilteredByConstructibleCategory = new List<EvaluableMessage_BuildingProduction>(this.aiEntityCity.Blackboard.GetMessages<EvaluableMessage_BuildingProduction>(BlackboardLayerID.City, (EvaluableMessage_BuildingProduction message) => message.CityGuid == this.aiEntityCity.City.GUID));

        IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
        Game game = gameService.Game as Game;
        // Turn gate: with 2 extensions and a frequency of 10, turn 19 returns (20 > 19) and turn
        // 20 continues (20 > 20 is false).
        if (this.aiEntityCity.City.ExtensionCount * this.aiEntityCity.AICityState.ExtensionProductionrequency > game.Turn)
        {
            return;
        }

        if (!DepartmentOfTheTreasury.CheckConstructiblePrerequisites(this.aiEntityCity.City, this.expansionConstructibleElement, ConstructionFlags.Prerequisite))
        {
            return;
        }

        // Both the prerequisites and the instant costs must pass before any position is scored.
        if (!departmentOfTheTreasury.CheckConstructibleInstantCosts(this.aiEntityCity.City, this.expansionConstructibleElement))
        {
            return;
        }
        EvaluableMessage_BuildingProduction evaluableMessage_BuildingProduction = messagesFilteredByConstructibleCategory.Find((EvaluableMessage_BuildingProduction match) => match.ConstructibleElementName == this.expansionConstructibleElement.Name);
        if (evaluableMessage_BuildingProduction == null)
        {
            // Candidate positions are scored fresh on every call that reaches this point.
            WorldPositionScore[] worldPositionExpansionScore = this.worldPositionEvaluationAIHelper.GetWorldPositionExpansionScore(this.Empire, this.aiEntityCity.City);
            // Clears outputs and overrides left from an earlier evaluation, so only this pass's
            // modifiers are registered.
            this.decisionMaker.UnregisterAllOutput();
            this.decisionMaker.ClearAIParametersOverrides();
            // Must be assigned before EvaluateDecisions, because the parameter callback reads this
            // field.
            this.expansionModifiers = this.aiEntityCity.AICityState.GetParameterModiferByName(AICityState.ExpansionParameterModifier);
            int i = 0;
            while (i < this.expansionModifiers.Length)
            {
                AIParameter.AIModifier aiModifier = this.expansionModifiers[i];
                this.decisionMaker.RegisterOutput(aiModifier.Name);
                i++;
            }
            // A null or empty result posts nothing, and the check runs again on a later pass.
            Decision[] decisions = this.decisionMaker.EvaluateDecisions(worldPositionExpansionScore);
            if (decisions == null || decisions.Length == 0)
            {
                return;
            }
            // Only the first decision is used, and an Invalid position posts nothing.
            if (decisions[0].Element is WorldPositionScore)
            {
                WorldPositionScore worldPositionScore = (WorldPositionScore)decisions[0].Element;
                if (worldPositionScore.WorldPosition != WorldPosition.Invalid)
                {
                    evaluableMessage_BuildingProduction = new EvaluableMessage_BuildingProduction();
                    evaluableMessage_BuildingProduction.BuildingPosition = WorldPosition.Invalid;
                    evaluableMessage_BuildingProduction.CityGuid = this.aiEntityCity.City.GUID;
                    evaluableMessage_BuildingProduction.ConstructibleElementName = this.expansionConstructibleElement.Name;
                    // The new request starts Pending with score 1 and a timeout of 1, and goes on
                    // the player's blackboard.
                    evaluableMessage_BuildingProduction.MessageScore = 1;
                    evaluableMessage_BuildingProduction.TimeOut = 1;
                    evaluableMessage_BuildingProduction.BuildingPosition = worldPositionScore.WorldPosition;
                    evaluableMessage_BuildingProduction.EvaluationState = EvaluableMessage.EvaluableMessageState.Pending;
                    evaluableMessage_BuildingProduction.State = BlackboardMessage.StateValue.Message_InProgress;
                    evaluableMessage_BuildingProduction.BuildingWorldPositionScore = new WorldPositionScore(worldPositionScore);
                    this.AIEntity.AIPlayer.Blackboard.AddMessage(evaluableMessage_BuildingProduction);
                }
            }
        }
        else if (evaluableMessage_BuildingProduction.EvaluationState == EvaluableMessage.EvaluableMessageState.Reset)
        {
            evaluableMessage_BuildingProduction.TimeOut = 1;
            evaluableMessage_BuildingProduction.EvaluationState = EvaluableMessage.EvaluableMessageState.Pending;
        }
        else if (evaluableMessage_BuildingProduction.EvaluationState == EvaluableMessage.EvaluableMessageState.Producing)
        {
            evaluableMessage_BuildingProduction.TimeOut = 1;
        }
        return;
    }

    /// <summary>
    /// Returns the value of the modifier whose name matches, or 0 when nothing matches or before
    /// any modifiers are loaded. The element is ignored. With modifiers A=0.5 and B=2, "B" gives 2
    /// and "C" gives 0.
    /// </summary>
    private float DecisionParameterContextModifier(WorldPositionScore aiEvaluableElement, Cyrotor.StaticString aiParameterName)
	{
		if (this.expansionModifiers != null)
		{
			AIParameter.AIModifier aimodifier = Array.Find<AIParameter.AIModifier>(this.expansionModifiers, (AIParameter.AIModifier modifier) => modifier.Name == aiParameterName);
			if (aimodifier != null)
			{
				return aimodifier.Value;
			}
		}
		return 0f;
	}

	/// <summary>
	/// Turns a score of exactly zero, positive or negative, into -1 and passes every other score
	/// through. A score of 0 becomes -1, and 0.3 stays 0.3.
	/// </summary>
	private float DecisionScoreTransferFunction(WorldPositionScore aiEvaluableElement, float score)
	{
		if (Math.Abs(score) < float.Epsilon)
		{
			return -1f;
		}
		return score;
	}
}
