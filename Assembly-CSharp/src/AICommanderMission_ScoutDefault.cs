/*
 * Drives one army to scout a target region held by a given enemy empire. SetParameters supplies
 * the enemy and the region, TryComputeArmyMissionParameter picks a destination and starts a
 * "ScoutRegion" army mission, and Running ticks that army mission each turn. The commander mission
 * succeeds once the enemy's city in the region is visible to the commander's empire, or once
 * enough of the region is explored. When an army mission reaches its destination, the mission goes
 * back to Initializing so a new destination is chosen. The target region and the enemy are saved
 * as indices and resolved against the current game on load.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public class AICommanderMission_ScoutDefault : AICommanderMissionWithRequestArmy, IXmlSerializable
{
	#region properties
	public List<int> ListOfRegionTarget { get; set; }
	
	/// <summary>
	/// Fraction of the region that must be explored to count as done. It is 0.6 by default and is
	/// replaced by the mission definition's "RatioOfExplorationToReach" value in Load.
	/// </summary>
	public float RatioOfExplorationToReach { get; set; }

	/// <summary>
	/// Read-only exploration ratio of the target region for the commander's empire; it returns 0
	/// when the commander, its empire or the target is missing.
	/// </summary>
	public float DEBUG_RatioOfExploration
	{
		get
		{
			if(Commander != null && RegionTarget != null && Commander.Empire != null)
			{
				var worldAtlas = AIScheduler.Services.GetService<IWorldAtlasAIHelper>();
				return worldAtlas.GetRegionExplorationRatio( Commander.Empire, RegionTarget);
			}
			return 0f;
		}
	}
	public Region RegionTarget { get; set; }

	public Empire Enemy { get; set; }
	#endregion

	#region constructor
	public AICommanderMission_ScoutDefault()
	{
		this.RatioOfExplorationToReach = 0.6f;
		this.RegionTarget = null;
		this.Enemy = null;
		this.ListOfRegionTarget = null;
	}
	#endregion

	#region XmlSerializable Implementation
	public override void ReadXml(Cyrotor.Xml.XmlReader reader)
	{
		// A saved index of -1 stands for no target region; any other value indexes the world's
		// region array.
		var regionTargetIndex = reader.GetAttribute<int>("RegionTargetIndex");
		this.RegionTarget = null;
		if (regionTargetIndex > -1)
		{
			var gameService = Services.GetService<IGameService>();
			var game = gameService.Game as global::Game;
			var world = game.World;
			this.RegionTarget = world.Regions[regionTargetIndex];
		}
		var enemyEmpireIndex = reader.GetAttribute<int>("EnemyEmpireIndex");
		this.Enemy = null;
		if(enemyEmpireIndex >= 0)
		{
			var gameService = Services.GetService<IGameService>();
			var game = gameService.Game as global::Game;				
			this.Enemy = game.Empires[enemyEmpireIndex];
		}

		base.ReadXml(reader);
	}

	public override void WriteXml(Cyrotor.Xml.XmlWriter writer)
	{
		// -1 is written for a null target or enemy, matching the checks in ReadXml.
		writer.WriteAttributeString<int>("RegionTargetIndex", this.RegionTarget == null? -1 : this.RegionTarget.Index);
		writer.WriteAttributeString<int>("EnemyEmpireIndex", (this.Enemy == null)? -1 : this.Enemy.Index);
		base.WriteXml(writer);
	}
	#endregion

	#region Tickable Implementation
	public override void Initialize(AICommander commander)
	{
		base.Initialize(commander);
	}
	#endregion

	#region IArmyMission Implementation
	/// <summary>
	/// There are two ways to finish: the enemy's city in the target region sits on a position
	/// visible to the commander's empire, or the region reaches RatioOfExplorationToReach. A city
	/// owned by any other empire only counts through the exploration test.
	/// </summary>
	public bool IsMissionCompleted()
	{
		if(this.RegionTarget.City != null && this.RegionTarget.City.Empire == this.Enemy)
		{
			var gameService = Services.GetService<IGameService>();
			var visibilityService = gameService.Game.Services.GetService<IVisibilityService>();
			if(visibilityService.IsWorldPositionVisibleFor(this.RegionTarget.City.WorldPosition, this.Commander.Empire))
			{
				return true;
			}
		}

		var worldAtlas = AIScheduler.Services.GetService<IWorldAtlasAIHelper>();
		if(worldAtlas.IsRegionExplored( this.Commander.Empire, this.RegionTarget, this.RatioOfExplorationToReach))
		{
			return true;
		}
		return false;
	}
	#endregion

	#region Mission Methods
	public override void Load()
	{
		base.Load();
		string parameterValueString = string.Empty;
		if (this.MissionDefinition.TryGetValue("RatioOfExplorationToReach", out parameterValueString))
		{
			this.RatioOfExplorationToReach = float.Parse(parameterValueString, CultureInfo.InvariantCulture);
		}
	}

	public override void Release()
	{
		base.Release();
		this.RegionTarget = null;
		this.Enemy = null;
	}

	public override void SetParameters(AICommanderMissionDefinition missionDefinition, params object[] parameters)
	{
		base.SetParameters(missionDefinition, parameters);
		// Parameters are positional: index 0 is the enemy empire and index 1 is the target region.
		// A value of another type becomes null here and later fails the mission in
		// TryComputeArmyMissionParameter.
		this.Enemy = parameters[0] as Empire;
		this.RegionTarget = parameters[1] as Region;
	}

    protected override ArmyPattern CreateArmyPattern()
    {
        var intelligenceAIHelper = AIScheduler.Services.GetService<IIntelligenceAIHelper>();
		// Asks for half of the strongest military power estimated in the region, never below 1. An
		// estimate of 7 gives 3.5, while an estimate of 1.2 gives 0.6 and is raised to 1.
		var militaryPower = intelligenceAIHelper.EvaluateMaxMilitaryPowerOfRegion(this.Commander.Empire, this.RegionTarget.Index) / 2f;
		militaryPower = Math.Max(1f, militaryPower);

        return intelligenceAIHelper.GenerateArmyPattern(militaryPower, 5, (int)this.Commander.Empire.GetPropertyValue(SimulationProperties.ArmyUnitSlot), null);
    }

	protected override bool TryComputeArmyMissionParameter()
	{
		if (this.Enemy == null)
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
			return false;
		}
		if (this.RegionTarget == null)
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
			return false;
		}
		// A missing enemy or region fails the mission outright, but a missing army only returns
		// false and leaves Completion as it was.
		this.ArmyMissionParameters.Clear();
		if (this.AIDataArmyGUID == GameEntityGUID.Zero)
		{
			return false;
		}
		AIData_Army aidata_Army = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
		if (aidata_Army == null)
		{
			return false;
		}
		var currentPosition = aidata_Army.Army.WorldPosition;
		WorldPosition worldPosition;
		// When no destination is found, the region counts as done and the mission succeeds without
		// creating an army mission.
		if (this.TryGetNextUnknowPositioninRegion(currentPosition, out worldPosition))
		{
			var parameters = new List<object>();
			parameters.Add(worldPosition);
			if (this.TryCreateArmyMission(this.AIDataArmyGUID, "ScoutRegion", parameters))
			{
				return true;
			}
		}
		else
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Success;
		}
		return false;
	}

	protected override void Running()
	{
		if (this.AIDataArmyGUID == GameEntityGUID.Zero)
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Interrupted;
			return;
		}
		AIData_Army aidata_Army = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
		// With no army mission yet, the mission is marked Initializing so a scouting order is
		// computed again.
		if (aidata_Army.ArmyMission == null)
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
			return;
		}
		
		// Checked before ticking, so a region already seen needs no further move.
		if(this.IsMissionCompleted())
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Success;
			return;
		}
		switch (aidata_Army.ArmyMission.Completion)
		{
		case AIArmyMission.AIArmyMissionCompletion.Running:
			aidata_Army.ArmyMission.Tick();
                    
			if(this.IsMissionCompleted())
			{
				this.Completion = AICommanderMission.AICommanderMissionCompletion.Success;
			}
			break;
		case AIArmyMission.AIArmyMissionCompletion.Fail:
		{
			var reason = aidata_Army.ArmyMission.ErrorCode;		
			// These movement failures only stop this mission ticking and clear the army mission so
			// it can be rebuilt later; any other error fails the mission.
			if(reason == AIArmyMission.AIArmyMissionErrorCode.DestinationNotReached
				|| reason == AIArmyMission.AIArmyMissionErrorCode.NoMovementPoint
				|| reason == AIArmyMission.AIArmyMissionErrorCode.NoSavingPosition )
			{	
				this.State = TickableState.NoTick;
				aidata_Army.ResetArmyMission();
			}
			else
			{
				this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
			}
			break;
		}
		case AIArmyMission.AIArmyMissionCompletion.Success:
			{
				// The destination was reached but the mission is not complete, so the army mission
				// is cleared and the next destination is picked from Initializing.
				this.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
				aidata_Army.ResetArmyMission();
			}
			break;
		}
	}

	protected override void Success()
	{
		base.Success();
		this.State = TickableState.NoTick;

	}
	#endregion

	#region Helper
	/// <summary>
	/// Takes the position of the target region farthest from the army's current position, chosen
	/// from all of the region's positions. It returns false only when the helper leaves
	/// WorldPosition.Invalid.
	/// </summary>
	private bool TryGetNextUnknowPositioninRegion(WorldPosition initialPosition, out WorldPosition toReach)
	{
		var gameService = Services.GetService<IGameService>();
		var pathfindingService = gameService.Game.Services.GetService<IPathfindingService>();
		var worldPositionAI = AIScheduler.Services.GetService<IWorldPositionEvaluationAIHelper>();
		var worldAtlasAI = AIScheduler.Services.GetService<IWorldAtlasAIHelper>();
		
		var nextToReach = WorldPosition.Invalid;
		worldPositionAI.ComputeFarestPositionInList(this.RegionTarget.WorldPositions, initialPosition, out nextToReach);		
		toReach = nextToReach;
		if(toReach != WorldPosition.Invalid)
		{
			return true;
		}
		return false;
	}
	#endregion

}
