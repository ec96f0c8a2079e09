/*
 * Keeps one minor-faction army patrolling for an AI roaming commander. SetParameters supplies a
 * target Region and whether to stay inside it, and TryGetArmyData binds the first army that has no
 * commander mission. TryComputeArmyMissionParameter then sends that army, through a
 * "MinorFactionRoaming" army mission, either to the farthest tile of the region or to a random
 * reachable tile within its line of sight. While running, the mission also records the nearest
 * Army or City in the commander's CurrentTargetGUID, which the commander reads when it picks its
 * next mission.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;


public class AICommanderMission_RoamingDefault : AICommanderMission, IXmlSerializable
{
	private IEndTurnService endTurnService = null;

	public AICommanderMission_RoamingDefault()
	{
		this.RegionTarget = null;
		this.StayInRegion = true;
	}

	public Region RegionTarget { get; set; }

	public bool StayInRegion { get; set; }

	public override void ReadXml(XmlReader reader)
	{
		// The region is saved as its index into the world's region list, with -1 meaning no
		// region; a restored index must still fall within world.Regions.
		int regionIndex  =  reader.GetAttribute<int>("RegionTargetIndex");
		this.RegionTarget = null;
		if (regionIndex > -1)
		{
			IGameService gameService  =  Services.GetService<IGameService>();
			Game game  =  gameService.Game as Game;
			World world  =  game.World;
			this.RegionTarget = world.Regions[regionIndex];
		}
		base.ReadXml(reader);
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<int>("RegionTargetIndex", (this.RegionTarget == null) ? -1 : this.RegionTarget.Index);
		base.WriteXml(writer);
	}

	public override void Initialize(AICommander commander)
	{
		base.Initialize(commander);
		this.endTurnService  =  Services.GetService<IEndTurnService>();
	}

	public override void SetParameters(AICommanderMissionDefinition missionDefinition, params object[] parameters)
	{
		base.SetParameters(missionDefinition, parameters);
		this.RegionTarget  =  (parameters[0] as Region);
		// parameters needs at least two elements and the second must be a boxed bool, or the
		// unboxing cast throws; a first element that is not a Region leaves RegionTarget null.
		this.StayInRegion  =  ((bool)parameters[1]);
	}

	public override void Release()
	{
		base.Release();
		this.RegionTarget  =  null;
	}

	protected override bool TryGetArmyData()
	{
		if (this.RegionTarget == null)
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
			return false;
		}
		if (this.AIDataArmyGUID.IsValid)
		{
			return true;
		}
		DepartmentOfDefense agency  =  this.Commander.Empire.GetAgency<DepartmentOfDefense>();
		// Unlike the siege mission, no distances are compared: the first free army in the
		// department's list is taken.
		for (int i  =  0; i < agency.Armies.Count; i++)
		{
			AIData_Army aIData_Army;
			if (this.aiDataRepository.TryGetAIData<AIData_Army>(agency.Armies[i].GUID, out aIData_Army) && aIData_Army.CommanderMission == null)
			{
				aIData_Army.AssignCommanderMission(this);
				this.AIDataArmyGUID  =  aIData_Army.Army.GUID;
				return true;
			}
		}
		return false;
	}

	protected override bool TryComputeArmyMissionParameter()
	{
		this.ArmyMissionParameters.Clear();
		AIData_Army aIData  =  this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
		if (aIData == null || aIData.Army == null)
		{
			return false;
		}
		WorldPosition worldPosition  =  aIData.Army.WorldPosition;
		int lineOfSightVisionRange  =  aIData.Army.LineOfSightVisionRange;
		WorldPosition nextPosition;
		bool hasNextPosition;
		// With StayInRegion the destination is the region tile farthest from the army; otherwise
		// it is a random tile within the army's vision range.
		if (this.StayInRegion)
		{
			hasNextPosition = this.TryGetNextPatrolingPositionInRegion(worldPosition, out nextPosition);
		}
		else
		{
			hasNextPosition = this.TryGetNextPatrolingInRange(worldPosition, lineOfSightVisionRange, out nextPosition);
		}
		if (hasNextPosition)
		{
			List<object> parameters = new List<object>();
			parameters.Add(nextPosition);
			if (this.TryCreateArmyMission(this.AIDataArmyGUID, "MinorFactionRoaming", parameters))
			{
				return true;
			}
		}
		return false;
	}

	protected override void Running()
	{
		AIData_Army aIData_Army  =  this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
		if (aIData_Army == null || aIData_Army.ArmyMission == null)
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Interrupted;
			return;
		}
		AICommander_Roaming aICommander_Roaming  =  this.Commander as AICommander_Roaming;
		// A target is looked up only while the commander has none, so an existing target is kept
		// across ticks.
		if (!aICommander_Roaming.CurrentTargetGUID.IsValid)
		{
			IWorldPositionable nearestTarget = this.GetNearestTarget(aIData_Army.Army);
			if (nearestTarget != null)
			{
				aICommander_Roaming.CurrentTargetGUID = (nearestTarget as IGameEntityWithWorldPosition).GUID;
			}
		}
		switch (aIData_Army.ArmyMission.Completion)
		{
		case AIArmyMission.AIArmyMissionCompletion.Running:
			aIData_Army.ArmyMission.Tick();
			break;
		case AIArmyMission.AIArmyMissionCompletion.Fail:
			switch (aIData_Army.ArmyMission.ErrorCode)
			{
			// These failures reset the army mission and stop ticking but leave Completion
			// unchanged.
			case AIArmyMission.AIArmyMissionErrorCode.DestinationNotReached:
			case AIArmyMission.AIArmyMissionErrorCode.NoMovementPoint:
			case AIArmyMission.AIArmyMissionErrorCode.NoSavingPosition:
				this.State  =  TickableState.NoTick;
				aIData_Army.ArmyMission.Reset();
				break;
			// A missing path sends the mission back to Initializing without resetting the army
			// mission.
			case AIArmyMission.AIArmyMissionErrorCode.PathNotFound:
				this.Completion  =  AICommanderMission.AICommanderMissionCompletion.Initializing;
				this.State  =  TickableState.NoTick;
				break;
			default:
				this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
				break;
			}
			break;
		// Reaching the destination restarts from Initializing; unlike the siege mission, State is
		// not changed here.
		case AIArmyMission.AIArmyMissionCompletion.Success:
			aIData_Army.ArmyMission.Reset();
			this.Completion  =  AICommanderMission.AICommanderMissionCompletion.Initializing;
			break;
		}
	}

	protected bool TryGetNextPatrolingPositionInRegion(WorldPosition initialPosition, out WorldPosition toReach)
	{
		if (this.RegionTarget == null)
		{
			toReach  =  WorldPosition.Invalid;
			return false;
		}
		IWorldPositionEvaluationAIHelper service  =  AIScheduler.Services.GetService<IWorldPositionEvaluationAIHelper>();
		Region regionTarget  =  this.RegionTarget;
		WorldPosition invalid  =  WorldPosition.Invalid;
		// ComputeFarestPositionInList fills the out value, which counts only when it is valid and
		// differs from the start, so an army already standing on the farthest tile gets no new
		// position.
		service.ComputeFarestPositionInList(regionTarget.WorldPositions, initialPosition, out invalid);
		toReach  =  invalid;
		if (toReach != WorldPosition.Invalid && toReach != initialPosition)
		{
			return true;
		}
		return false;
	}

	protected bool TryGetNextPatrolingInRange(WorldPosition initialPosition, int range, out WorldPosition toReach)
	{
		IGameService gameService  =  Services.GetService<IGameService>();
		// Example: with range 3 the circle around initialPosition supplies the candidates, which
		// are then narrowed to tiles a ground unit can both stop on and pass through.
		WorldCircle worldCircle  =  new WorldCircle(initialPosition, range);
		Game game  =  gameService.Game as Game;
		List<WorldPosition> candidates  =  new List<WorldPosition>(worldCircle.GetWorldPositions(game.World.WorldParameters));
		IPathfindingService service  =  gameService.Game.Services.GetService<IPathfindingService>();
		
		candidates.RemoveAll(delegate(WorldPosition match) {
			return !service.IsTileStopable(match, PathfindingMovementCapacity.Ground, default(PathfindingFlags));
		});
		
		candidates.RemoveAll(delegate(WorldPosition match) {
			return !service.IsTilePassable(match, PathfindingMovementCapacity.Ground, default(PathfindingFlags));
		});
		
		if (candidates.Count == 0)
		{
			toReach  =  WorldPosition.Invalid;
			return false;
		}
		// A new Random is created on each call; random.Next(n) returns 0 to n-1, so every
		// remaining tile, including the start tile if it survived filtering, is equally likely,
		// and picking the start returns false.
		System.Random random  =  new System.Random();
		WorldPosition worldPosition  =  candidates[random.Next(candidates.Count)];
		toReach  =  worldPosition;
		if (toReach != WorldPosition.Invalid && toReach != initialPosition)
		{
			return true;
		}
		return false;
	}

	private IWorldPositionable GetNearestTarget(Army army)
	{
		IGameService gameService  =  Services.GetService<IGameService>();
		IWorldPositionningService service  =  gameService.Game.Services.GetService<IWorldPositionningService>();
		List<IWorldPositionable> targets  =  new List<IWorldPositionable>();
		if (service.TryGetListOfTargetInRange(army, -1, true, out targets))
		{
			// The comparison subtracts the two distances, so the list ends up ordered nearest
			// first.
			targets.Sort(new Comparison<IWorldPositionable>(delegate(IWorldPositionable left, IWorldPositionable right) {
				return service.GetDistance(left.WorldPosition, army.WorldPosition) - service.GetDistance(right.WorldPosition, army.WorldPosition);
			}));
			// Filtering happens after sorting, so targets[0] is the nearest remaining entry.
			targets.RemoveAll(delegate(IWorldPositionable match) {
				return !(match is Army) && !(match is City);
			});
			// Cities besieged by another empire are dropped, while unbesieged cities and cities
			// besieged by the army's own empire stay eligible.
			targets.RemoveAll(delegate(IWorldPositionable match) {
				return match is City && (match as City).BesiegingEmpireIndex != -1 && (match as City).BesiegingEmpireIndex != army.Empire.Index;
			});
			
			// Null is returned when the lookup fails or when no target survives filtering.
			if (targets.Count != 0)
			{
				return targets[0];
			}
		}
		return null;
	}
}
