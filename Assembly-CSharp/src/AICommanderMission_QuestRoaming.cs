/*
 * Turns a quest objective into an endless patrol. SetParameters resolves the objective's target
 * empire. TryComputeArmyMissionParameter picks the tile of the army's current region farthest from
 * the army and creates a "LesserFactionPatrolAt" army mission toward it, passing the target empire
 * along. Running ticks that army mission and reacts to its result; a success sends completion back
 * to Initializing, so a new patrol point is computed and the army keeps roaming. The target empire
 * is saved as its index, with -1 meaning none, and restored from the game's empire list on load.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using System;
using System.Collections.Generic;
using Cyrotor.Xml.Serialization;

public class AICommanderMission_QuestRoaming : AICommanderMissionQuest, IXmlSerializable
{
    public AICommanderMission_QuestRoaming()
    {
        this.TargetEmpire = null;
    }

    public Empire TargetEmpire { get; set; }

    /// <summary>
    /// Reads the Xml.
    /// </summary>
    public override void ReadXml(XmlReader reader)
    {
        // The attribute is read before base.ReadXml, matching WriteXml, which writes it before the
        // base data.
        int attribute = reader.GetAttribute<int>("TargetEmpireIndex");
        // Any value of -1 or below leaves no target; a non-negative value is used directly as a
        // position in game.Empires.
        if (attribute > -1)
        {
            IGameService service = Services.GetService<IGameService>();

            Game game = service.Game as Game;

            this.TargetEmpire = game.Empires[attribute];
        }
        else
        {
            this.TargetEmpire = null;
        }
        base.ReadXml(reader);
    }
    
    public override void WriteXml(XmlWriter writer)
    {
        // A null target is written as -1, which ReadXml turns back into null.
        writer.WriteAttributeString<int>("TargetEmpireIndex", (this.TargetEmpire == null) ? -1 : this.TargetEmpire.Index);
        base.WriteXml(writer);
    }

    public override void Initialize(AICommander commander)
    {
        base.Initialize(commander);
    }

    public override void Release()
    {
        base.Release();
        this.TargetEmpire = null;
    }

    public override void SetParameters(AICommanderMissionDefinition missionDefinition, params object[] parameters)
    {
        base.SetParameters(missionDefinition, parameters);

        IGameService gameService = Services.GetService<IGameService>();
        Game game = gameService.Game as Game;
        // When the objective has no target (-1), TargetEmpire keeps its current value, which is
        // the constructor's null for a new mission.
        int targetEmpireIndex = this.objective.TargetEmpireIndex;
        if (targetEmpireIndex != -1)
        {
            this.TargetEmpire = game.Empires[targetEmpireIndex];
        }
    }

    protected override bool TryComputeArmyMissionParameter()
    {
        // Cleared first, so a failed attempt leaves no parameters from the previous patrol behind.
        this.ArmyMissionParameters.Clear();
        AIData_Army aidata = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
        if (aidata == null || aidata.Army == null)
        {
            return false;
        }

        WorldPosition patrolPosition;
        // This is false when the army already stands on the farthest tile or no tile was found;
        // then no army mission is created and the method returns false.
        bool foundPosition = this.TryGetNextPatrolingPositionInRegion(aidata.Army.WorldPosition, out patrolPosition);
        if (foundPosition)
        {
            List<object> values = new List<object>();
            values.Add(patrolPosition);
            // The target empire is passed as is, even when it is null.
            values.Add(this.TargetEmpire);
            if (base.TryCreateArmyMission(this.AIDataArmyGUID, "LesserFactionPatrolAt", values))
            {
                return true;
            }
        }

        return false;
    }

    protected override void Running()
    {
        AIData_Army aidata = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
        // Missing AI data or a missing army mission counts as an interruption, while a missing
        // army counts as a failure.
        if (aidata == null || aidata.ArmyMission == null)
        {
            this.Completion = AICommanderMission.AICommanderMissionCompletion.Interrupted;
            return;
        }
        if (aidata.Army == null)
        {
            this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
            return;
        }
        // Completion states other than the three handled here reach the default case and leave
        // this mission unchanged for the tick.
        switch (aidata.ArmyMission.Completion)
        {
            case AIArmyMission.AIArmyMissionCompletion.Running:
                {
                    aidata.ArmyMission.Tick();
                    break;
                }
            case AIArmyMission.AIArmyMissionCompletion.Success:
                {
                    // Resetting and going back to Initializing makes the commander compute a new
                    // point: an army that reaches the far edge of its region next heads to the
                    // tile farthest from that edge.
                    aidata.ArmyMission.Reset();
                    this.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
                    break;
                }
            case AIArmyMission.AIArmyMissionCompletion.Fail:
                {
                    AIArmyMission.AIArmyMissionErrorCode errorCode = aidata.ArmyMission.ErrorCode;
                    switch (errorCode)
                    {
                        // These errors are treated as passing: the army mission is reset and this
                        // mission stops ticking, but its Completion is left as it was.
                        case AIArmyMission.AIArmyMissionErrorCode.NoMovementPoint:
                        case AIArmyMission.AIArmyMissionErrorCode.DestinationNotReached:
                        case AIArmyMission.AIArmyMissionErrorCode.TargetLocked:
                        case AIArmyMission.AIArmyMissionErrorCode.NoSavingPosition:
                            {
                                this.State = TickableState.NoTick;
                                aidata.ArmyMission.Reset();
                                break;
                            }
                        // With no path, a new patrol point is computed as after a success, but
                        // ticking stops as well.
                        case AIArmyMission.AIArmyMissionErrorCode.PathNotFound:
                            {
                                this.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
                                this.State = TickableState.NoTick;
                                break;
                            }
                        // Any other error ends the commander mission as failed.
                        default:
                            {
                                this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
                                break;
                            }
                    }
                    break;
                }
            default:
                {
                    break;
                }
        }
    }

    /// <summary>
    /// Finds the region that contains initialPosition and asks the AI helper for the position in
    /// that region's WorldPositions farthest from it. Returns false when the helper gives Invalid
    /// or the start position itself, as in a one-tile region, so no zero-length patrol is issued.
    /// </summary>
    protected bool TryGetNextPatrolingPositionInRegion(WorldPosition initialPosition, out WorldPosition toReach)
    {
        IGameService gameService = Services.GetService<IGameService>();
        Game game = gameService.Game as Game;
        IWorldPositionningService worldPositionningService = game.Services.GetService<IWorldPositionningService>();
        Region currentRegion = worldPositionningService.GetRegion(initialPosition);
        IWorldPositionEvaluationAIHelper aiHelper = AIScheduler.Services.GetService<IWorldPositionEvaluationAIHelper>();

        WorldPosition initializeWorldPosition = WorldPosition.Invalid;
        aiHelper.ComputeFarestPositionInList(currentRegion.WorldPositions, initialPosition, out initializeWorldPosition);
        
        toReach = initializeWorldPosition;
        if(toReach != WorldPosition.Invalid && toReach != initialPosition)
        {
            return true;
        }

        return false;   
    }
}
