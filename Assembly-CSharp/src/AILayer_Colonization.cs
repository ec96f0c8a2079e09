/*
 * Drives an AI empire's colonization by creating colonization commanders, one per generation call
 * at most. Initialize registers the layer's need passes and builds two decision makers, one
 * scoring regions and one scoring tiles, both weighted by the strategy layer's colonization
 * modifiers. GenerateNewCommander first ranks candidate regions and keeps those that are pacified
 * or being pacified. It then targets the first region no commander holds yet, with ranked settle
 * positions. An empire with no city and no selectable region falls back to its first army's
 * region, keeping only tiles that army reaches in one turn.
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
using UnityEngine;

public class AILayer_Colonization : AILayerCommanderController
{
	private const int MaxNumberOfPositionCandidateToColonization = 5;

	private WorldAtlas worldAtlas;

	/// <summary>
	/// Passed to the intelligence helper as the exploration threshold when listing regions to
	/// colonize.
	/// </summary>
	private float explorationRatioToReach;

	private Cyrotor.Unity.AI.DecisionMaker<WorldPositionScore> decisionMakerPosition;

	private DecisionMaker<Region> decisionMakerRegion;

	public AILayer_Colonization()
	{
	}

	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		// The base initializer runs to completion before the passes and decision makers below are
		// set up.
		IEnumerator enumerator = base.Initialize(aiEntity);
		yield return enumerator;
		IGameService service = Services.GetService<IGameService>();
		Game game = service.Game as Game;
		this.worldAtlas = game.World.Atlas;
		this.AIEntity.RegisterPass(AIEntity.Passes.CreateLocalNeeds.ToString(), "AILayer_Colonization_CreateLocalNeedsPass", new AIEntity.AIAction(this.CreateLocalNeeds), new StaticString[0]);
		this.AIEntity.RegisterPass(AIEntity.Passes.ExecuteNeeds.ToString(), "AILayer_Colonization_ExecuteNeedsPass", new AIEntity.AIAction(this.ExecuteNeeds), new StaticString[0]);
		IWorldPositionEvaluationAIHelper serviceWP = AIScheduler.Services.GetService<IWorldPositionEvaluationAIHelper>();
		// The position decision maker asks DecisionParameterContextModifierPosition for
		// per-parameter context values, so strategy modifiers change tile scores.
		this.decisionMakerPosition = new DecisionMaker<WorldPositionScore>(serviceWP, serviceWP.GetEmpireCityProxy(this.AIEntity.Empire), new Func<WorldPositionScore, StaticString, float>(this.DecisionParameterContextModifierPosition), null);
		IWorldAtlasAIHelper serviceRegion = AIScheduler.Services.GetService<IWorldAtlasAIHelper>();
		// The region decision maker has no context modifier, but its scores pass through
		// DecisionScoreTransferFunction, which adds the region's exploration ratio.
		this.decisionMakerRegion = new DecisionMaker<Region>(serviceRegion, serviceWP.GetEmpireCityProxy(this.AIEntity.Empire), null, new Func<Region, float, float>(this.DecisionScoreTransferFunction));
		yield break;
	}

	public override void Release()
	{
		this.worldAtlas = null;
		this.decisionMakerPosition = null;
		this.decisionMakerRegion = null;
	}

	protected override void GenerateNewCommander()
	{
		base.GenerateNewCommander();
		AILayer_Strategy layer = this.AIEntity.GetLayer<AILayer_Strategy>();
		// Nothing is created while this layer already owns any commander, or while the strategy
		// layer disables the colonization category.
		if (base.AICommanders.Count > 0 || layer.IsCommanderDisable(AICommanderMissionDefinition.AICommanderCategory.Colonization))
		{
			return;
		}
		DepartmentOfTheInterior agency = this.AIEntity.Empire.GetAgency<DepartmentOfTheInterior>();
		IEntityInfoAIHelper service = AIScheduler.Services.GetService<IEntityInfoAIHelper>();
		// An empire that already has cities does not expand while it holds the unhappy-city
		// approval status; an empire with no city skips this check.
		if (agency.Cities.Count > 0 && service.IsEmpireInApprovalStatus(this.AIEntity.Empire, "ApprovalStatusTagCityUnhappy"))
		{
			return;
		}
		List<Region> regions = null;
		if (this.TrySelectRegionToColonize(this.AIEntity.Empire, out regions))
		{
			IGameService gameService = Services.GetService<IGameService>();
			IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
			// Regions arrive in decision order, so the best-ranked region not already targeted is
			// used. The method returns after that region even when no position was found, so at
			// most one commander is added per call.
			for (int i = 0; i < regions.Count; i++)
			{
				if (!this.IsCommanderAssociatedToRegion(regions[i]))
				{
					WorldPosition[] positions = null;
					this.SelectPositionToColonize(regions[i], out positions, false);
					if (positions != null)
					{
						AICommander_Colonization aICommanderColonization = new AICommander_Colonization()
						{
							AIPlayer = this.AIEntity.AIPlayer,
							Empire = this.AIEntity.Empire,
                            RegionTarget = regions[i],
							ListOfPosition = positions,
							Escort = true,
							Immediate = false
						};
						base.AddCommander(aICommanderColonization, false);
					}
					return;
				}
			}
		}
		else if (agency.Cities.Count == 0)
		{
			DepartmentOfDefense departmentOfDefense = this.AIEntity.Empire.GetAgency<DepartmentOfDefense>();
			if (departmentOfDefense.Armies.Count > 0)
			{
				IGameService gameService = Services.GetService<IGameService>();
				IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
				// The first army's position decides the region; other armies are not considered.
				Region region = worldPositionningService.GetRegion(departmentOfDefense.Armies[0].WorldPosition);
				if (!this.IsCommanderAssociatedToRegion(region))
				{
					WorldPosition[] positions = null;
					this.SelectPositionToColonize(region, out positions, true);
					if (positions != null)
					{
						AICommander_Colonization aICommanderColonization = new AICommander_Colonization()
						{
							AIPlayer = this.AIEntity.AIPlayer,
							Empire = this.AIEntity.Empire,
                            RegionTarget = region,
							ListOfPosition = positions,
							Escort = false,
							Immediate = true
						};
						base.AddCommander(aICommanderColonization, false);
					}
				}
			}
		}
	}

	/// <summary>
	/// True when the army can stand on the destination within numberOfTurn turns. Fewer turn
	/// control points than numberOfTurn counts as reachable. Otherwise the control point of the
	/// last allowed turn must be both the destination and the path's final tile.
	/// </summary>
	private bool CanReachPositionInTurn(Army army, WorldPosition destination, int numberOfTurn)
	{
		IGameService service = Services.GetService<IGameService>();
		IPathfindingService pathfindingService = service.Game.Services.GetService<IPathfindingService>();
		if (army.WorldPosition.Equals(destination))
		{
			return true;
		}
		// Fog of war is ignored so unexplored tiles do not block the path; a null result means no
		// path and returns false.
		PathfindingResult pathfindingResult = pathfindingService.FindPath(army, army.WorldPosition, destination, PathfindingManager.RequestMode.Default, null, PathfindingFlags.IgnoreFogOfWar, null);
		if (pathfindingResult == null)
		{
			return false;
		}
		WorldPath worldPath = new WorldPath();
		worldPath.Build(army, pathfindingResult, numberOfTurn, false);
		if ((int)worldPath.ControlPoints.Length < numberOfTurn)
		{
			return true;
		}
		// ControlPoints holds indexes into WorldPositions. With numberOfTurn 1, ControlPoints[0]
		// gives the tile where the first turn ends.
		WorldPosition turnEndPosition = worldPath.WorldPositions[(int)worldPath.ControlPoints[numberOfTurn - 1]];
		return turnEndPosition == destination && turnEndPosition == worldPath.WorldPositions[worldPath.Length - 1];
	}

	/// <summary>
	/// True when any owned commander already targets this region; each commander is cast to
	/// AICommander_Colonization.
	/// </summary>
	private bool IsCommanderAssociatedToRegion(Region regionCandidate)
	{
		for (int i = 0; i < base.AICommanders.Count; i++)
		{
			if ((base.AICommanders[i] as AICommander_Colonization).RegionTarget == regionCandidate)
			{
				return true;
			}
		}
		return false;
	}

	private bool TrySelectRegionToColonize(Empire empire, out List<Region> regionList)
	{
		IIntelligenceAIHelper service = AIScheduler.Services.GetService<IIntelligenceAIHelper>();
		AILayer_Strategy layer = this.AIEntity.GetLayer<AILayer_Strategy>();
		List<Region> regions = new List<Region>();
		// The helper fills the candidate list; when it finds none, the method ends with a null
		// list and false.
		if (service.TryGetListOfRegionToColonize(this.AIEntity.Empire, this.explorationRatioToReach, out regions))
		{
			IWorldAtlasAIHelper worldAtlasAIHelper = AIScheduler.Services.GetService<IWorldAtlasAIHelper>();
			// The decision maker is reused between calls, so its outputs and overrides are reset
			// before registering the current strategy modifiers.
			this.decisionMakerRegion.UnregisterAllOutput();
			this.decisionMakerRegion.ClearAIParametersOverrides();
			AIParameter.AIModifier[] parameterModiferByName = layer.GetParameterModiferByName(AILayer_Strategy.ColonizationParameterModifier);
			if (parameterModiferByName != null)
			{
				for (int i = 0; i < (int)parameterModiferByName.Length; i++)
				{
					this.decisionMakerRegion.RegisterOutput(parameterModiferByName[i].Name);
				}
			}
			Cyrotor.Unity.AI.Decision[] decisionArray = this.decisionMakerRegion.EvaluateDecisions(regions.ToArray());
			if (decisionArray != null && (int)decisionArray.Length != 0)
			{
				regionList = new List<Region>();
				for (int j = 0; j < (int)decisionArray.Length; j++)
				{
					Region element = decisionArray[j].Element as Region;
					// Every evaluated region gets its colonization preference refreshed, including
					// regions filtered out just below.
					worldAtlasAIHelper.RefreshColonizationPreference(empire, element, decisionArray[j].Score);
					// A region is kept only when a pacification commander is working on it or the
					// helper reports it pacified for this empire.
					if (!this.IsPacificationInProgress(element) && !worldAtlasAIHelper.IsRegionPacified(this.AIEntity.Empire, element))
					{
						continue;
					}
					regionList.Add(element);
				}
				if (regionList.Count != 0)
				{
					return true;
				}
			}
		}
		// Reached when no candidates, no decisions or no kept region remain; callers get a null
		// list.
		regionList = null;
		return false;
	}

	private bool SelectPositionToColonize(Region region, out WorldPosition[] sortedPosition, bool immediate = false)
	{
		IWorldPositionEvaluationAIHelper service = AIScheduler.Services.GetService<IWorldPositionEvaluationAIHelper>();
		IWorldAtlasAIHelper worldAtlasAIHelper = AIScheduler.Services.GetService<IWorldAtlasAIHelper>();
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		// Each tile of the region gets a colonization score for this empire before the decision
		// maker ranks them.
		WorldPositionScore[] worldPositionColonizationScore = service.GetWorldPositionColonizationScore(this.AIEntity.Empire, region.WorldPositions);
		if (immediate)
		{
			// Immediate mode assumes the empire has at least one army and uses the first one.
			DepartmentOfDefense departmentOfDefense = this.AIEntity.Empire.GetAgency<DepartmentOfDefense>();
			Army army = departmentOfDefense.Armies[0];
			List<WorldPositionScore> worldPositionScores = new List<WorldPositionScore>(worldPositionColonizationScore);
			int num = 1;
			// num is 1, so only tiles the army can reach within a single turn stay candidates.
			worldPositionScores.RemoveAll((WorldPositionScore item) => !this.CanReachPositionInTurn(army, item.WorldPosition, num));
			worldPositionColonizationScore = worldPositionScores.ToArray();
		}
		this.decisionMakerPosition.UnregisterAllOutput();
		this.decisionMakerPosition.ClearAIParametersOverrides();
		AILayer_Strategy layer = this.AIEntity.GetLayer<AILayer_Strategy>();
		AIParameter.AIModifier[] parameterModiferByName = layer.GetParameterModiferByName(AILayer_Strategy.ColonizationParameterModifier);
		if (parameterModiferByName != null)
		{
			for (int i = 0; i < parameterModiferByName.Length; i++)
			{
				this.decisionMakerPosition.RegisterOutput(parameterModiferByName[i].Name);
			}
		}
		Cyrotor.Unity.AI.Decision[] decisionArray = this.decisionMakerPosition.EvaluateDecisions(worldPositionColonizationScore);
		// An empty result, for example when no tile is reachable in immediate mode, yields a null
		// array and false.
		if (decisionArray == null || decisionArray.Length == 0)
		{
			sortedPosition = null;
			return false;
		}
		int positionCount = Math.Max(decisionArray.Length, Math.Min(decisionArray.Length, 5));
		IGameService gameService = Services.GetService<IGameService>();
		IPathfindingService pathfindingService = gameService.Game.Services.GetService<IPathfindingService>();
		WorldPosition[] positions = new WorldPosition[positionCount];
		for (int j = 0; j < positionCount; j++)
		{
			// Decisions come back in ranked order, so positions[0] is the preferred settle tile.
			WorldPositionScore element = (WorldPositionScore)decisionArray[j].Element;
			positions[j] = element.WorldPosition;
		}
		sortedPosition = positions;
		return true;
	}

	/// <summary>
	/// Supplies the context value for one decision parameter: the value of the strategy layer's
	/// colonization modifier with the same name, or 0 when none matches or the entity is not an
	/// AIEntity_Empire. The tile itself does not affect the result.
	/// </summary>
	private float DecisionParameterContextModifierPosition(WorldPositionScore aiEvaluableElement, StaticString aiParameterName)
	{
		AIEntity_Empire aIEntityEmpire = this.AIEntity as AIEntity_Empire;
		if (aIEntityEmpire != null)
		{
			AILayer_Strategy layer = this.AIEntity.GetLayer<AILayer_Strategy>();
			// A null modifier list is replaced by an empty array so Array.Find simply returns
			// null.
			AIParameter.AIModifier aIModifier = Array.Find<AIParameter.AIModifier>(layer.GetParameterModiferByName(AILayer_Strategy.ColonizationParameterModifier) ?? new AIParameter.AIModifier[0], (AIParameter.AIModifier modifier) => (StaticString)modifier.Name == aiParameterName);
			if (aIModifier != null)
			{
				return aIModifier.Value;
			}
		}
		return 0f;
	}

	/// <summary>
	/// Adds the empire's exploration ratio of the region to the raw score; a raw score of 0.6 with
	/// a ratio of 0.25 becomes 0.85.
	/// </summary>
	private float DecisionScoreTransferFunction(Region aiEvaluableElement, float score)
	{
		IWorldAtlasAIHelper service = AIScheduler.Services.GetService<IWorldAtlasAIHelper>();
		float regionExplorationRatio = service.GetRegionExplorationRatio(this.AIEntity.Empire, aiEvaluableElement);
		score = score + regionExplorationRatio;
		return score;
	}

	/// <summary>
	/// Reads the empire blackboard's commander messages and ignores canceled or failed ones. It
	/// returns true when any remaining pacification message targets this region's index.
	/// </summary>
	private bool IsPacificationInProgress(Region region)
	{
		IEnumerable<CommanderMessage> messages = this.AIEntity.AIPlayer.Blackboard.GetMessages<CommanderMessage>(BlackboardLayerID.Empire);
		List<CommanderMessage> commanderMessages = new List<CommanderMessage>(messages);
		commanderMessages.RemoveAll((CommanderMessage match) => match.State == BlackboardMessage.StateValue.Message_Canceled || match.State == BlackboardMessage.StateValue.Message_Failed);
		return commanderMessages.Exists((CommanderMessage match) => match.CommanderCategory == AICommanderMissionDefinition.AICommanderCategory.Pacification && match.RegionIndex == region.Index);
	}
}
