/*
 * Drives one army toward a chosen city and keeps an "AttackCity" army mission running against it.
 * SetParameters takes the city, CreateArmyPattern describes the army to request,
 * TryComputeArmyMissionParameter turns the city into that army mission, and Running ticks the army
 * mission and maps its outcome onto this mission's Completion and State. When the owning commander
 * is an AICommander_OffensiveWar that has not set IsAutorizedToAttack, Running defers to Pending
 * instead. Only the target city's GUID is saved here; everything else goes through the base class.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class AICommanderMission_AttackCityDefault : AICommanderMissionWithRequestArmy, IXmlSerializable
{
    #region XML serialization

    public AICommanderMission_AttackCityDefault()
    {
        this.TargetCity = null;
    }

    public override void ReadXml(XmlReader reader)
    {
        // The target is stored as the city's GUID and resolved back through the game's entity
        // repository, and only when the GUID passes IsValid; otherwise TargetCity keeps the null
        // the constructor gave it.
        GameEntityGUID targetGUID = (GameEntityGUID)reader.GetAttribute<ulong>("TargetGUID");

        if (targetGUID.IsValid)
        {
            var gameService = Services.GetService<IGameService>();

            IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
            IGameEntity gameEntity;
            // If the entity is missing or is not a City, TargetCity ends up null, and
            // TryComputeArmyMissionParameter then returns false.
            gameEntityRepositoryService.TryGetValue(targetGUID, out gameEntity);
            TargetCity = gameEntity as City;
        }
        base.ReadXml(reader);
    }

    public override void WriteXml(XmlWriter writer)
    {
        // A null target is written as GameEntityGUID.Zero.
        writer.WriteAttributeString<ulong>("TargetGUID", (ulong)(TargetCity == null ? GameEntityGUID.Zero : TargetCity.GUID));
        base.WriteXml(writer);
    }

    #endregion

    #region Property

    public City TargetCity { get; set; }

    #endregion

    #region Method

    public override void SetParameters(AICommanderMissionDefinition missionDefinition, params object[] parameters)
    {
        base.SetParameters(missionDefinition, parameters);

        // Anything but a City in parameters[0] leaves TargetCity null, and
        // TryComputeArmyMissionParameter then returns false.
        this.TargetCity = parameters[0] as City;
    }

    public override void Release()
    {
        base.Release();

        this.TargetCity = null;
    }

    protected override ArmyPattern CreateArmyPattern()
    {
        IIntelligenceAIHelper intelligenceAIHelper = AIScheduler.Services.GetService<IIntelligenceAIHelper>();

        float threatMaxPercentageOfMyMilitaryScore = float.MaxValue;

        // The threat limit is float.MaxValue, so unlike the defense mission nothing ties it to a
        // region; 5 and the empire's ArmyUnitSlot count are passed through unchanged.
        return intelligenceAIHelper.GenerateArmyPattern(threatMaxPercentageOfMyMilitaryScore, 5, (int)this.Commander.Empire.GetPropertyValue(SimulationProperties.ArmyUnitSlot));
    }

    protected override bool TryComputeArmyMissionParameter()
    {
        this.ArmyMissionParameters.Clear();

        // Retrieve the AI army
        var armyData = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);

        if (armyData == null || armyData.Army == null)
            return false;

        City city = this.TargetCity;
        if (city == null)
            return false;

        // A city besieged by another empire is refused; an unbesieged city, or one this
        // commander's own empire is besieging, goes ahead.
        if (city.BesiegingEmpire != null && city.BesiegingEmpire != this.Commander.Empire)
            return false;

        var parameters = new List<object> { city };
        if (this.TryCreateArmyMission(this.AIDataArmyGUID, "AttackCity", parameters))
            return true;

        return false;
    }

    protected override void Running()
    {
        var armyData = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
        if ((armyData == null) || (armyData.ArmyMission == null))
        {
            this.Completion = AICommanderMissionCompletion.Interrupted;
            return;
        }
        AICommander_OffensiveWar ennemyCommander= this.Commander as AICommander_OffensiveWar;
        // The attack is held while the offensive commander has not set IsAutorizedToAttack; for
        // any other commander type the cast gives null and the attack is never held.
        if(ennemyCommander!=null && !ennemyCommander.IsAutorizedToAttack)
        {
            this.Pending();
        }
        else
        {
        switch (armyData.ArmyMission.Completion)
        {
            case AIArmyMission.AIArmyMissionCompletion.Running:
                armyData.ArmyMission.Tick();
                break;
            case AIArmyMission.AIArmyMissionCompletion.Fail:
                AIArmyMission.AIArmyMissionErrorCode errorCode = armyData.ArmyMission.ErrorCode;
                // Movement failures leave Completion as it is and only stop ticking and reset the
                // army mission; every other error fails this mission.
                if ((errorCode == AIArmyMission.AIArmyMissionErrorCode.DestinationNotReached) || (errorCode == AIArmyMission.AIArmyMissionErrorCode.NoMovementPoint) || (errorCode == AIArmyMission.AIArmyMissionErrorCode.NoSavingPosition))
                {
                    this.State = TickableState.NoTick;
                    armyData.ArmyMission.Reset();
                }
                else
                {
                    this.Completion = AICommanderMissionCompletion.Fail;
                }
                break;
            case AIArmyMission.AIArmyMissionCompletion.Success:
                armyData.ArmyMission.Reset();
                // Success does not end the mission: the army mission is reset and Completion goes
                // back to Initializing.
                this.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
                break;
        }
        }
    }

    /// <summary>
    /// Keeps the mission in Running but stops ticking it, so a held attack leaves the army mission
    /// untouched.
    /// </summary>
    protected override void Pending()
    {
        this.Completion = AICommanderMission.AICommanderMissionCompletion.Running;
        this.State = TickableState.NoTick;
    }

    #endregion
}
