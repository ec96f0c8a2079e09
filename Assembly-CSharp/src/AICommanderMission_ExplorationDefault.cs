/*
 * Sends one requested army to explore a target region until the empire's exploration ratio there
 * passes RatioOfExplorationToReach. That threshold defaults to 0.6 and can be overridden by the
 * mission definition in Load. Each army mission is an "ExploreAt" move to the region position
 * farthest from the army. When it succeeds, Completion goes back to Initializing, so the next
 * destination is computed from the army's new position. Running checks the ratio before and after
 * each tick, and Success stops further ticking. The region is saved as its index into
 * World.Regions.
 */
using System.Collections.Generic;
using System.Globalization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class AICommanderMission_ExplorationDefault : AICommanderMissionWithRequestArmy, IXmlSerializable
{
	public float RatioOfExplorationToReach { get; set; }

	public float DEBUG_RatioOfExploration
	{
		// Reports the current ratio for inspection; it gives 0 when there is no commander or
		// region.
		get
		{
			IWorldAtlasAIHelper service = AIScheduler.Services.GetService<IWorldAtlasAIHelper>();
			if (base.Commander != null && RegionTarget != null)
			{
				return service.GetRegionExplorationRatio(base.Commander.Empire, RegionTarget);
			}
			return 0f;
		}
	}

	public Region RegionTarget { get; set; }

	public AICommanderMission_ExplorationDefault()
	{
		RatioOfExplorationToReach = 0.6f;
		RegionTarget = null;
	}

	public override void ReadXml(XmlReader reader)
	{
		int attribute = reader.GetAttribute<int>("RegionTargetIndex");
		RegionTarget = null;
		// -1 means no region; any index from 0 up is looked up directly in World.Regions.
		if (attribute > -1)
		{
			World world = (Services.GetService<IGameService>().Game as Game).World;
			RegionTarget = world.Regions[attribute];
		}
		base.ReadXml(reader);
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString("RegionTargetIndex", (RegionTarget == null) ? (-1) : RegionTarget.Index);
		base.WriteXml(writer);
	}

	public override void Initialize(AICommander commander)
	{
		base.Initialize(commander);
	}

	public bool IsMissionCompleted()
	{
		IWorldAtlasAIHelper service = AIScheduler.Services.GetService<IWorldAtlasAIHelper>();
		// Asks the helper with RatioOfExplorationToReach as the threshold for this empire and
		// region.
		if (service.IsRegionExplored(base.Commander.Empire, RegionTarget, RatioOfExplorationToReach))
		{
			return true;
		}
		return false;
	}

	public override void Load()
	{
		base.Load();
		if (MissionDefinition.TryGetValue((StaticString)"RatioOfExplorationToReach", out var value))
		{
			// float.Parse uses the invariant culture, so the definition's dot decimal separator
			// is read the same under every locale.
			RatioOfExplorationToReach = float.Parse(value, CultureInfo.InvariantCulture);
		}
	}

	public override void Release()
	{
		base.Release();
		RegionTarget = null;
	}

	public override void SetParameters(AICommanderMissionDefinition missionDefinition, params object[] parameters)
	{
		base.SetParameters(missionDefinition, parameters);
		RegionTarget = (parameters[0] as Region);
	}

	protected override ArmyPattern CreateArmyPattern()
	{
		IIntelligenceAIHelper service = AIScheduler.Services.GetService<IIntelligenceAIHelper>();
		// The empire's ArmyUnitSlot value is truncated to int before being passed as the pattern's
		// slot count.
		return service.GenerateArmyPattern(1f, 5, (int)base.Commander.Empire.GetPropertyValue(SimulationProperties.ArmyUnitSlot), null);
	}

	protected override bool TryComputeArmyMissionParameter()
	{
		// A missing region fails the mission; a missing army (checked next) only returns false and
		// leaves Completion unchanged.
		if (RegionTarget == null)
		{
			Completion = AICommanderMissionCompletion.Fail;
			return false;
		}
		ArmyMissionParameters.Clear();
		if (AIDataArmyGUID == GameEntityGUID.Zero)
		{
			return false;
		}
		AIData_Army aIData_Army = aiDataRepository.GetAIData<AIData_Army>(AIDataArmyGUID);
		if (aIData_Army == null)
		{
			return false;
		}
		WorldPosition worldPosition = aIData_Army.Army.WorldPosition;
		// The army mission is created only when a destination was found, because &&
		// short-circuits.
		if (TryGetNextUnknowPositioninRegion(worldPosition, out var toReach) && TryCreateArmyMission(AIDataArmyGUID, "ExploreAt", new List<object> { toReach }))
		{
			return true;
		}
		return false;
	}

	protected override void Running()
	{
		if (AIDataArmyGUID == GameEntityGUID.Zero)
		{
			Completion = AICommanderMissionCompletion.Interrupted;
			return;
		}
		AIData_Army aIData_Army = aiDataRepository.GetAIData<AIData_Army>(AIDataArmyGUID);
		// With no army mission yet, Initializing makes the next step compute one.
		if (aIData_Army.ArmyMission == null)
		{
			Completion = AICommanderMissionCompletion.Initializing;
			return;
		}
		// Checking before the tick avoids moving an army whose region is already explored enough.
		if (IsMissionCompleted())
		{
			Completion = AICommanderMissionCompletion.Success;
			return;
		}
		switch (aIData_Army.ArmyMission.Completion)
		{
		case AIArmyMission.AIArmyMissionCompletion.Running:
			aIData_Army.ArmyMission.Tick();
			// Checking again after the tick reports success in the same call in which the
			// threshold is reached.
			if (IsMissionCompleted())
			{
				Completion = AICommanderMissionCompletion.Success;
			}
			break;
		case AIArmyMission.AIArmyMissionCompletion.Fail:
		{
			AIArmyMission.AIArmyMissionErrorCode errorCode = aIData_Army.ArmyMission.ErrorCode;
			// Movement problems stop ticking and clear the army mission without changing
			// Completion, so the exploration resumes later.
			if (errorCode == AIArmyMission.AIArmyMissionErrorCode.DestinationNotReached || errorCode == AIArmyMission.AIArmyMissionErrorCode.NoMovementPoint || errorCode == AIArmyMission.AIArmyMissionErrorCode.NoSavingPosition)
			{
				base.State = TickableState.NoTick;
				aIData_Army.ResetArmyMission();
				break;
			}
			// A failed go-to order restarts from Initializing with a cleared army mission.
			if (errorCode == AIArmyMission.AIArmyMissionErrorCode.OrderGoToFail)
			{
				Completion = AICommanderMissionCompletion.Initializing;
				aIData_Army.ResetArmyMission();
				break;
			}
			// A failed search resets the army mission but still fails the commander mission below.
			if (errorCode == AIArmyMission.AIArmyMissionErrorCode.SearchFail)
			{
				aIData_Army.ArmyMission.Reset();
			}
			Completion = AICommanderMissionCompletion.Fail;
			break;
		}
		case AIArmyMission.AIArmyMissionCompletion.Success:
			// Each reached position leads to a new farthest-position target from wherever the army
			// now stands.
			Completion = AICommanderMissionCompletion.Initializing;
			aIData_Army.ResetArmyMission();
			break;
		}
	}

	protected override void Success()
	{
		base.Success();
		base.State = TickableState.NoTick;
	}

	private bool TryGetNextUnknowPositioninRegion(WorldPosition initialPosition, out WorldPosition toReach)
	{
		IWorldPositionEvaluationAIHelper evaluationHelper = AIScheduler.Services.GetService<IWorldPositionEvaluationAIHelper>();
		Region regionTarget = RegionTarget;
		WorldPosition farthestPosition = WorldPosition.Invalid;
		// Searches the region's own positions for the one farthest from the army's start. If the
		// helper leaves the result as WorldPosition.Invalid, no destination exists and false is
		// returned.
		evaluationHelper.ComputeFarestPositionInList(regionTarget.WorldPositions, initialPosition, out farthestPosition);
		toReach = farthestPosition;
		if (toReach != WorldPosition.Invalid)
		{
			return true;
		}
		return false;
	}
}
