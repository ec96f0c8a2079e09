/*
 * Sends one of the empire's own armies to attack a single target city. TryGetArmyData binds the
 * nearest army that has AI data and no commander mission. TryComputeArmyMissionParameter builds an
 * "AttackCity" army mission for it, unless another empire is already besieging the city. Running
 * ticks that mission and reacts to its outcome. TargetCity is set by SetParameters, restored from
 * its GUID by ReadXml, and cleared by Release. The mission succeeds only once the city can no
 * longer be found in the game entity repository.
 */
#region

using System.Collections.Generic;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.Unity.Framework;

#endregion

public class AICommanderMission_MinorAttackCity : AICommanderMission, IXmlSerializable
{
    #region Fields

    private IEndTurnService endTurnService;

    #endregion

    #region Constructors and Destructors

    public AICommanderMission_MinorAttackCity()
    {
        this.TargetCity = null;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Null means no target, and TryGetArmyData then marks the mission as failed.
    /// </summary>
    public City TargetCity { get; set; }

    #endregion

    #region Public Methods

    public override void ReadXml(XmlReader reader)
    {
        // This is read before base.ReadXml, matching WriteXml, which writes the attribute before
        // the base content.
        GameEntityGUID targetGUID = (GameEntityGUID) reader.GetAttribute<ulong>("TargetGUID");
        // An invalid GUID leaves TargetCity unchanged. A valid GUID that no longer resolves to a
        // City sets it to null through the "as" cast.
        if (targetGUID.IsValid)
        {
            IGameService gameService = Services.GetService<IGameService>();
            IGameEntityRepositoryService gameEntityRepositoryService =
                gameService.Game.Services.GetService<IGameEntityRepositoryService>();
            IGameEntity entity;
            gameEntityRepositoryService.TryGetValue(targetGUID, out entity);
            this.TargetCity = entity as City;
        }
        base.ReadXml(reader);
    }

    public override void WriteXml(XmlWriter writer)
    {
        // Attributes have to come before any child content, so the target GUID is written ahead of
        // base.WriteXml. A missing city is stored as GameEntityGUID.Zero.
        writer.WriteAttributeString("TargetGUID",
            (ulong) (this.TargetCity == null ? GameEntityGUID.Zero : this.TargetCity.GUID));
        base.WriteXml(writer);
    }

    #endregion

    #region IXmlSerializable

    #endregion

    #region ICommanderMission

    /// <summary>
    ///     This method is called once right after the construction of the commander mission template.
    /// </summary>
    /// <param name="commander"> The commander it-self. </param>
    public override void Initialize(AICommander commander)
    {
        base.Initialize(commander);
        this.endTurnService = Services.GetService<IEndTurnService>();
    }

    /// <summary>
    ///     This methods is called just after the template is assigned to the commander.
    /// </summary>
    /// <param name="missionDefinition"> </param>
    /// <param name="parameters"> </param>
    public override void SetParameters(AICommanderMissionDefinition missionDefinition, params object[] parameters)
    {
        base.SetParameters(missionDefinition, parameters);
        // The parameters must hold at least one element. A non-City first element leaves
        // TargetCity null, and the next TryGetArmyData fails the mission.
        this.TargetCity = parameters[0] as City;
    }

    /// <summary>
    ///     This method is called by the commander when the commander is released and the commander mission is active.
    /// </summary>
    public override void Release()
    {
        base.Release();
        this.TargetCity = null;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Returns true at once when an army is already bound. Otherwise it searches every army of the
    /// empire for the one nearest the city and binds it. With no candidate it returns false and
    /// leaves Completion unchanged.
    /// </summary>
    protected override bool TryGetArmyData()
    {
        //Check Target
        if (this.TargetCity == null)
        {
            this.Completion = AICommanderMissionCompletion.Fail;
            return false;
        }
        if (this.AIDataArmyGUID.IsValid)
        {
            return true;
        }
        IGameService gameService = Services.GetService<IGameService>();
        IWorldPositionningService worldPositionningService =
            gameService.Game.Services.GetService<IWorldPositionningService>();

        AIData_Army aiData;
        DepartmentOfDefense department = this.Commander.Empire.GetAgency<DepartmentOfDefense>();

        float shortestDistance = float.MaxValue;
        GameEntityGUID selectedAIDataArmyGUID = GameEntityGUID.Zero;
        AIData_Army selectedAIData = null;
        for (int i = 0; i < department.Armies.Count; i++)
        {
            // Armies lacking AI data, or already holding a commander mission, are skipped so that
            // each army serves one mission at a time.
            if (!this.aiDataRepository.TryGetAIData(department.Armies[i].GUID, out aiData) ||
                aiData.CommanderMission != null)
            {
                continue;
            }
            float distance = worldPositionningService.GetDistance(department.Armies[i].WorldPosition,
                this.TargetCity.WorldPosition);
            // Strict less-than keeps the first of equally distant armies. Distances 5, 2 and 2
            // pick the second army.
            if (!(distance < shortestDistance))
            {
                continue;
            }

            shortestDistance = distance;
            selectedAIDataArmyGUID = department.Armies[i].GUID;
            selectedAIData = aiData;
        }

        // Zero is the "nothing selected" marker. Binding the AI data and recording its GUID happen
        // only when a candidate was found.
        if (selectedAIDataArmyGUID != GameEntityGUID.Zero)
        {
            selectedAIData.AssignCommanderMission(this);
            this.AIDataArmyGUID = selectedAIDataArmyGUID;
            return true;
        }
        return false;
    }

    protected override bool TryComputeArmyMissionParameter()
    {
        // Clearing first means a failed attempt leaves no parameters from an earlier call.
        this.ArmyMissionParameters.Clear();
        AIData_Army aiData = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
        if (aiData == null || aiData.Army == null)
        {
            return false;
        }

        // A siege by a different empire blocks the attack. A siege by this commander's own empire,
        // or no siege at all, lets it proceed.
        if ((this.TargetCity.BesiegingEmpire != null) && (this.TargetCity.BesiegingEmpire != this.Commander.Empire))
        {
            return false;
        }

        List<object> instructionParameters = new List<object>();
        instructionParameters.Add(this.TargetCity);

        // The city is the only instruction parameter of the "AttackCity" army mission.
        if (this.TryCreateArmyMission(this.AIDataArmyGUID, "AttackCity", instructionParameters))
        {
            return true;
        }

        return false;
    }

    protected override void Running()
    {
        // Losing the AI data or its army mission interrupts the commander mission rather than
        // failing it.
        AIData_Army aiData = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
        if (aiData == null || aiData.ArmyMission == null)
        {
            this.Completion = AICommanderMissionCompletion.Interrupted;
            return;
        }

        IGameService gameService = Services.GetService<IGameService>();
        IGameEntityRepositoryService gameEntityRepositoryService =
            gameService.Game.Services.GetService<IGameEntityRepositoryService>();
        IGameEntity entity;
        // The city missing from the repository is treated as success, the city no longer existing.
        if (!gameEntityRepositoryService.TryGetValue(this.TargetCity.GUID, out entity))
        {
            this.Completion = AICommanderMissionCompletion.Success;
            return;
        }

        switch (aiData.ArmyMission.Completion)
        {
            case AIArmyMission.AIArmyMissionCompletion.Running:
                aiData.ArmyMission.Tick();
                break;

            case AIArmyMission.AIArmyMissionCompletion.Fail:
                AIArmyMission.AIArmyMissionErrorCode errorCode = aiData.ArmyMission.ErrorCode;
                // These four movement and positioning codes reset the army mission and stop this
                // mission ticking. Other codes fail the commander mission, unless the city is
                // under siege.
                if ((errorCode != AIArmyMission.AIArmyMissionErrorCode.DestinationNotReached) &&
                    (errorCode != AIArmyMission.AIArmyMissionErrorCode.NoMovementPoint) &&
                    (errorCode != AIArmyMission.AIArmyMissionErrorCode.PathNotFound) &&
                    (errorCode != AIArmyMission.AIArmyMissionErrorCode.NoSavingPosition))
                {
                    if (this.TargetCity != null)
                    {
                        // While any empire, this one included, is besieging the city, a hard
                        // failure is handled like a movement failure: the army mission is reset
                        // and ticking stops instead of failing.
                        if (this.TargetCity.BesiegingEmpire != null)
                        {
                            this.State = TickableState.NoTick;
                            aiData.ArmyMission.Reset();
                            break;
                        }
                    }

                    this.Completion = AICommanderMissionCompletion.Fail;
                    break;
                }

                this.State = TickableState.NoTick;
                aiData.ArmyMission.Reset();
                break;

            case AIArmyMission.AIArmyMissionCompletion.Success:
                // A successful army mission is reset and the commander mission returns to
                // Initializing. Only the city's disappearance ends it with success.
                aiData.ArmyMission.Reset();
                this.Completion = AICommanderMissionCompletion.Initializing;
                break;
        }
    }
    #endregion
}
