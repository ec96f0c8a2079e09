/*
 * Sends one army, requested through the base class, to pacify the neutral villages of a target
 * region one at a time. TryComputeArmyMissionParameter picks the unpacified village nearest the
 * army and hands it to a "PacifyVillage" army mission. Running ticks that army mission and turns
 * its outcome into this mission's completion. After a village is done or after certain movement
 * errors, it resets the army mission so that a new village can be chosen. The mission succeeds
 * once the world atlas helper reports the region pacified for the commander's empire, or once no
 * unpacified village remains. The region comes in as the first parameter and is saved by index,
 * and Load needs the region's minor empire to reach its villages.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections.Generic;

public class AICommanderMission_Pacification : AICommanderMissionWithRequestArmy, IXmlSerializable
{
    /// <summary>
    /// This is set only in Load, from the region's minor empire. Village selection reads its
    /// village list, so it depends on Load having found a minor empire.
    /// </summary>
    private BarbarianCouncil barbarianCouncil;

    public Region RegionTarget { get; set; }

    public AICommanderMission_Pacification()
    {
        this.RegionTarget = null;
    }

    public override void ReadXml(XmlReader reader)
    {
        int regionIndex = reader.GetAttribute<int>("RegionTargetIndex");
        this.RegionTarget = null;
        // Any negative index means there is no target, and Load then fails the mission.
        if (regionIndex > -1)
        {
            IGameService gameService = Services.GetService<IGameService>();
            Game game = gameService.Game as Game;
            World world = game.World;
            this.RegionTarget = world.Regions[regionIndex];
        }
        base.ReadXml(reader);
    }

    public override void SetParameters(AICommanderMissionDefinition missionDefinition, params object[] parameters)
    {
        base.SetParameters(missionDefinition, parameters);
        // The region must be the first parameter. Any other value makes RegionTarget null.
        this.RegionTarget = (parameters[0] as Region);
    }

    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString<int>("RegionTargetIndex", (this.RegionTarget == null) ? -1 : this.RegionTarget.Index);
        base.WriteXml(writer);
    }

    public override void Load()
    {
        base.Load();
        // Without a region, or without a minor empire in it, there are no villages to pacify, so
        // the mission fails when loaded.
        if (this.RegionTarget == null || this.RegionTarget.MinorEmpire == null)
        {
            this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
        }
        else
        {
            this.barbarianCouncil = this.RegionTarget.MinorEmpire.GetAgency<BarbarianCouncil>();
        }
    }

    public bool IsMissionCompleted()
    {
        IWorldAtlasAIHelper service = AIScheduler.Services.GetService<IWorldAtlasAIHelper>();
        return service.IsRegionPacified(this.Commander.Empire, this.RegionTarget);
    }

    public override void Release()
    {
        base.Release();
        this.barbarianCouncil = null;
        this.RegionTarget = null;
    }

    protected override ArmyPattern CreateArmyPattern()
    {
        IIntelligenceAIHelper service = AIScheduler.Services.GetService<IIntelligenceAIHelper>();
        // The requested army is sized against the highest military power estimated in the region
        // for this empire, together with the empire's army unit slot count.
        float strongerEmpireArmyPower = service.EvaluateMaxMilitaryPowerOfRegion(this.Commander.Empire, this.RegionTarget.Index);
        return service.GenerateArmyPattern(strongerEmpireArmyPower, 5, (int)this.Commander.Empire.GetPropertyValue(SimulationProperties.ArmyUnitSlot), null);
    }

    protected override void Running()
    {
        // A missing army or missing AI data interrupts the mission instead of failing it. An army
        // that has no army mission fails it.
        if (this.AIDataArmyGUID == GameEntityGUID.Zero)
        {
            this.Completion = AICommanderMission.AICommanderMissionCompletion.Interrupted;
            return;
        }
        AIData_Army aidata = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
        if (aidata == null)
        {
            this.Completion = AICommanderMission.AICommanderMissionCompletion.Interrupted;
            return;
        }
        if (aidata.ArmyMission == null)
        {
            this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
            return;
        }
        // Pacification is checked before ticking, so a region pacified by other means ends the
        // mission at once and clears the army's mission.
        if (this.IsMissionCompleted())
        {
            this.State = TickableState.NoTick;
            aidata.ResetArmyMission();
            this.Completion = AICommanderMission.AICommanderMissionCompletion.Success;
            return;
        }
        AIArmyMission.AIArmyMissionCompletion completion = aidata.ArmyMission.Completion;
        switch (completion)
        {
            case AIArmyMission.AIArmyMissionCompletion.Running:
                aidata.ArmyMission.Tick();
                // The second check recognises success on the same tick in which the last village
                // gets pacified.
                if (this.IsMissionCompleted())
                {
                    this.Completion = AICommanderMission.AICommanderMissionCompletion.Success;
                }
                break;
            case AIArmyMission.AIArmyMissionCompletion.Fail:
                {
                    // TargetLocked only resets the army mission. OrderGoToFail and
                    // AlreadyInPosition send this mission back to Initializing with optional
                    // ticking, so a new parameter gets computed. DestinationNotReached,
                    // NoMovementPoint, PathNotFound and NoSavingPosition stop ticking and reset
                    // the army mission. Any other error fails the whole mission.
                    AIArmyMission.AIArmyMissionErrorCode errorCode = aidata.ArmyMission.ErrorCode;
                    if (errorCode == AIArmyMission.AIArmyMissionErrorCode.TargetLocked)
                    {
                        aidata.ResetArmyMission();
                    }
                    else if (errorCode != AIArmyMission.AIArmyMissionErrorCode.OrderGoToFail)
                    {
                        if (errorCode != AIArmyMission.AIArmyMissionErrorCode.AlreadyInPosition)
                        {
                            if (errorCode != AIArmyMission.AIArmyMissionErrorCode.DestinationNotReached)
                            {
                                if (errorCode != AIArmyMission.AIArmyMissionErrorCode.NoMovementPoint)
                                {
                                    if (errorCode != AIArmyMission.AIArmyMissionErrorCode.PathNotFound)
                                    {
                                        if (errorCode != AIArmyMission.AIArmyMissionErrorCode.NoSavingPosition)
                                        {
                                            this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
                                            break;
                                        }
                                    }
                                }
                            }
                            this.State = TickableState.NoTick;
                            aidata.ResetArmyMission();
                        }
                        else
                        {
                            this.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
                            this.State = TickableState.Optional;
                            aidata.ResetArmyMission();
                        }
                    }
                    else
                    {
                        this.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
                        this.State = TickableState.Optional;
                        aidata.ResetArmyMission();
                    }
                }
                break;
            case AIArmyMission.AIArmyMissionCompletion.Success:
                // A successful army mission means one village was handled. If the region is still
                // not pacified, the reset and the return to Initializing let the next nearest
                // village be chosen.
                if (this.IsMissionCompleted())
                {
                    this.Completion = AICommanderMission.AICommanderMissionCompletion.Success;
                }
                else
                {
                    this.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
                    aidata.ResetArmyMission();
                }
                break;
        }
    }

    protected override void Success()
    {
        base.Success();
        // Ticking stops once the mission has succeeded.
        this.State = TickableState.NoTick;
    }

    protected override bool TryComputeArmyMissionParameter()
    {
        if (this.RegionTarget == null)
        {
            this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
            return false;
        }
        // Parameters are cleared before the army check, so a mission that has no army yet keeps no
        // stale village.
        this.ArmyMissionParameters.Clear();
        if (this.AIDataArmyGUID == GameEntityGUID.Zero)
        {
            return false;
        }
        AIData_Army aiData = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
        Village village;
        if (this.TrySelectVillageToAttack(aiData, out village))
        {
            List<object> missionParameters = new List<object>();
            missionParameters.Add (village);
            if (this.TryCreateArmyMission(this.AIDataArmyGUID, "PacifyVillage", missionParameters))
            {
                return true;
            }
        }
        else
        {
            // When no unpacified village is left, the mission succeeds even if the atlas helper
            // has not reported the region pacified.
            this.Completion = AICommanderMission.AICommanderMissionCompletion.Success;
        }
        return false;
    }

    protected override void ArmyLost()
    {
        base.ArmyLost();
        // Losing the army still counts as success if the region ended up pacified.
        if (this.IsMissionCompleted())
        {
            this.Completion = AICommanderMission.AICommanderMissionCompletion.Success;
        }
    }

    private bool TrySelectVillageToAttack(AIData_Army aiArmyData, out Village target)
    {
        IGameService gameService = Services.GetService<IGameService>();
        IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
        // The scan keeps the smallest distance seen, starting from int.MaxValue. A tie keeps the
        // earlier village, so distances 4, 2 and 2 select the second village.
        int shortestDistance = int.MaxValue;
        Village village = null;
        for (int i = 0; i < this.barbarianCouncil.Villages.Count; i++)
        {
            if (!this.barbarianCouncil.Villages[i].HasBeenPacified)
            {
                int distance = worldPositionningService.GetDistance(aiArmyData.Army.WorldPosition, this.barbarianCouncil.Villages[i].WorldPosition);
                if (distance < shortestDistance)
                {
                    shortestDistance = distance;
                    village = this.barbarianCouncil.Villages[i];
                }
            }
        }
        target = village;
        return target != null;
    }
}
