/*
 * Keeps one army defending a region: it attacks an army of the empire besieging the region's city
 * when one stands on a district, and otherwise patrols to the region position farthest from the
 * army. SetParameters takes the region, and Initialize fetches the end-turn and world-positioning
 * services that CreateArmyPattern and TryComputeArmyMissionParameter later use, so Initialize has
 * to run before them. Running ticks the current army mission and, on success or on some failures,
 * sends this mission back to Initializing instead of ending it. The region is saved by its index,
 * with -1 for none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class AICommanderMission_DefenseDefault : AICommanderMissionWithRequestArmy, IXmlSerializable
{
    #region Service

    private IEndTurnService endTurnService;
    private IWorldPositionningService worldPositionningService;

    #endregion

    public AICommanderMission_DefenseDefault()
    {
        this.RegionTarget = null;
    }

    #region XML serialization

    public override void ReadXml(XmlReader reader)
    {
        int regionTargetIndex = reader.GetAttribute<int>("RegionTargetIndex");
        this.RegionTarget = null;

        // Indices below zero stand for no region; any other value indexes World.Regions directly,
        // so the saved index must match the loaded world.
        if (regionTargetIndex > -1)
        {
            var gameService = Services.GetService<IGameService>();

            Game game = gameService.Game as Game;
            World world = game.World;

            this.RegionTarget = world.Regions[regionTargetIndex];
        }
        base.ReadXml(reader);
    }

    public override void WriteXml(XmlWriter writer)
    {
        // -1 marks a missing region, matching the check in ReadXml.
        writer.WriteAttributeString<int>("RegionTargetIndex", (this.RegionTarget == null ? -1 : this.RegionTarget.Index));
        base.WriteXml(writer);
    }

    #endregion

    #region Properties

    public Region RegionTarget { get; set; }

    #endregion

    #region Methods

    public override void Initialize(AICommander commander)
    {
        base.Initialize(commander);
        this.endTurnService = Services.GetService<IEndTurnService>();

        var gameService = Services.GetService<IGameService>();

        this.worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
    }

    public override void Release()
    {
        base.Release();
        this.RegionTarget = null;
        this.endTurnService = null;
        this.worldPositionningService = null;
    }

    public override void SetParameters(AICommanderMissionDefinition missionDefinition, params object[] parameters)
    {
        base.SetParameters(missionDefinition, parameters);

        // Anything but a Region in parameters[0] leaves RegionTarget null, and
        // TryComputeArmyMissionParameter then fails the mission.
        this.RegionTarget = parameters[0] as Region;
    }

    #region MilitaryStep

    protected override ArmyPattern CreateArmyPattern()
    {
        IIntelligenceAIHelper intelligenceAIHelper = AIScheduler.Services.GetService<IIntelligenceAIHelper>();

        // RegionTarget must be set here; the value EvaluateMaxMilitaryPowerOfRegion returns for
        // its index becomes the starting threat value.
        float threatMaxPercentageOfMyMilitaryScore = intelligenceAIHelper.EvaluateMaxMilitaryPowerOfRegion(Commander.Empire, RegionTarget.Index);

        // AI cheat military power
        float MilitaryForceBuilder = 15f;
        float MilitaryGrowthRatio =  (1 + this.endTurnService.Turn / 20) * MilitaryForceBuilder; // Will grow for each 20 turn    
        // The threat value is raised to at least the turn-based floor: at turn 0 the floor is 15,
        // at turn 40 it is (1 + 2) * 15 = 45, so a region evaluated at 30 would use 45 then.
        threatMaxPercentageOfMyMilitaryScore = Mathf.Max(MilitaryGrowthRatio, threatMaxPercentageOfMyMilitaryScore);


        return intelligenceAIHelper.GenerateArmyPattern(threatMaxPercentageOfMyMilitaryScore, 5, (int)this.Commander.Empire.GetPropertyValue(SimulationProperties.ArmyUnitSlot));
    }

    protected override bool TryComputeArmyMissionParameter()
    {
        // Without a region the mission fails outright, unlike a missing army below, which only
        // returns false.
        if (this.RegionTarget == null)
        {
            this.Completion = AICommanderMissionCompletion.Fail;
            return false;
        }

        this.ArmyMissionParameters.Clear();

         if (this.AIDataArmyGUID == GameEntityGUID.Zero)
            return false;

        // check if some enemy is in the city
        if (this.RegionTarget.City != null && this.RegionTarget.City.BesiegingEmpire != null)
        {
            // Districts are checked in order; the first army of the besieging empire for which an
            // AttackArmy mission can be created wins, and a failed creation moves on to the next
            // district.
            for (int counter = 0; counter < RegionTarget.City.Districts.Count; counter++)
            {
                Army enemyArmy = worldPositionningService.GetArmyAtPosition(this.RegionTarget.City.Districts[counter].WorldPosition);

                if (enemyArmy != null && enemyArmy.Empire == this.RegionTarget.City.BesiegingEmpire)
                {
                    var parameters = new List<object> { enemyArmy };
                    if (this.TryCreateArmyMission(this.AIDataArmyGUID, "AttackArmy", parameters))
                        return true;
                }
            }
        }

        AIData_Army armyData = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);

        WorldPosition initialPosition = armyData.Army.WorldPosition;
        WorldPosition nextMovement;
        // With no besieger to attack, the army patrols to the region position farthest from where
        // it now stands, so each leg heads to the far side of the region.
        if (this.TryGetNextPatrolingPositionInRegion(initialPosition, out nextMovement))
        {
            var parameters = new List<object> { nextMovement };
            if (this.TryCreateArmyMission(this.AIDataArmyGUID, "PatrolAt", parameters))
                return true;
        }
        
        return false;
    }

    protected override void Running()
    {
        // A zero army GUID interrupts the mission, whereas a missing army mission only sends it
        // back to Initializing.
        if (this.AIDataArmyGUID == GameEntityGUID.Zero)
        {
            this.Completion = AICommanderMissionCompletion.Interrupted;
            return;
        }
        AIData_Army armyData = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);

        if (armyData.ArmyMission == null)
        {
            this.Completion = AICommanderMissionCompletion.Initializing;
            return;
        }

        switch (armyData.ArmyMission.Completion)
        {
            case AIArmyMission.AIArmyMissionCompletion.Running:
                armyData.ArmyMission.Tick();
                break;
            case AIArmyMission.AIArmyMissionCompletion.Fail:
                // Reset army mission if fail
                AIArmyMission.AIArmyMissionErrorCode errorCode = armyData.ArmyMission.ErrorCode;
                // Movement failures stop ticking and reset the army mission while leaving
                // Completion as it is.
                if ((errorCode == AIArmyMission.AIArmyMissionErrorCode.DestinationNotReached) || (errorCode == AIArmyMission.AIArmyMissionErrorCode.NoMovementPoint) || (errorCode == AIArmyMission.AIArmyMissionErrorCode.NoSavingPosition))
                {
                    this.State = TickableState.NoTick;
                    armyData.ResetArmyMission();
                }
                else if (errorCode == AIArmyMission.AIArmyMissionErrorCode.TargetLocked)
                {
                    armyData.ResetArmyMission();
                }
                else if (errorCode == AIArmyMission.AIArmyMissionErrorCode.AlreadyInPosition || errorCode == AIArmyMission.AIArmyMissionErrorCode.OrderGoToFail || errorCode == AIArmyMission.AIArmyMissionErrorCode.InvalidDestination)
                {
                    this.Completion = AICommanderMissionCompletion.Initializing;
                    State = TickableState.Optional;
                    armyData.ResetArmyMission();
                }
                else
                {
                    // Any other error fails the whole defense mission.
                    this.Completion = AICommanderMissionCompletion.Fail;
                }
                break;
            case AIArmyMission.AIArmyMissionCompletion.Success:
                // A finished patrol leg or attack does not end the defense; Completion goes back
                // to Initializing.
                this.Completion = AICommanderMissionCompletion.Initializing;
                armyData.ResetArmyMission();
                break;
        }
    }

    #endregion

    /// <summary>
    /// Asks the world-position helper for the entry of RegionTarget's WorldPositions farthest from
    /// initialPosition, and returns true only when the result is not WorldPosition.Invalid.
    /// </summary>
    private bool TryGetNextPatrolingPositionInRegion(WorldPosition initialPosition, out WorldPosition toReach)
    {
        var gameService = Services.GetService<IGameService>();
        IPathfindingService pathfindingService = gameService.Game.Services.GetService<IPathfindingService>();
        IWorldPositionEvaluationAIHelper worldPositionEvaluationAIHelper = AIScheduler.Services.GetService<IWorldPositionEvaluationAIHelper>();
        IWorldAtlasAIHelper worldAtlasAIHelper = AIScheduler.Services.GetService<IWorldAtlasAIHelper>();
        IIntelligenceAIHelper intelligenceAIHelper = AIScheduler.Services.GetService<IIntelligenceAIHelper>();

        Region region = this.RegionTarget;
       
        WorldPosition foundWorldPosition = WorldPosition.Invalid;

        worldPositionEvaluationAIHelper.ComputeFarestPositionInList(region.WorldPositions, initialPosition, out foundWorldPosition);

        toReach = foundWorldPosition;
        if (toReach != WorldPosition.Invalid)
        {
            return true;
        }

        return false;
    }

    #endregion
}
