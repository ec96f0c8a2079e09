/*
 * Drives one of the empire's own armies against a single target army. TryGetArmyData binds the
 * nearest army that has AI data and no commander mission. TryComputeArmyMissionParameter turns the
 * target into an "AttackArmy" army mission, and Running ticks that mission and reacts to its
 * outcome. TargetArmy holds the target: SetParameters sets it, ReadXml restores it from a saved
 * GUID, and Release clears it. In the code here, the mission succeeds only when the target can no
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

public class AICommanderMission_MinorAttackArmy : AICommanderMission, IXmlSerializable
{
    #region Fields

    private IEndTurnService endTurnService;

    #endregion

    #region Constructors and Destructors

    public AICommanderMission_MinorAttackArmy()
    {
        this.TargetArmy = null;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Null means no target, and TryGetArmyData then marks the mission as failed.
    /// </summary>
    public Army TargetArmy { get; set; }

    #endregion

    #region Public Methods

    public override void ReadXml(XmlReader reader)
    {
        // This is read before base.ReadXml, mirroring WriteXml, which writes the same attribute
        // before the base content.
        GameEntityGUID targetGUID = (GameEntityGUID) reader.GetAttribute<ulong>("TargetGUID");
        // An invalid GUID leaves TargetArmy as it was. A valid GUID that no longer resolves to an
        // Army sets it to null through the "as" cast.
        if (targetGUID.IsValid)
        {
            IGameService gameService = Services.GetService<IGameService>();
            IGameEntityRepositoryService gameEntityRepositoryService =
                gameService.Game.Services.GetService<IGameEntityRepositoryService>();
            IGameEntity entity;
            gameEntityRepositoryService.TryGetValue(targetGUID, out entity);
            this.TargetArmy = entity as Army;
        }
        base.ReadXml(reader);
    }

    public override void WriteXml(XmlWriter writer)
    {
        // XML attributes must precede child content, so the target GUID is written before
        // base.WriteXml. A missing target is stored as GameEntityGUID.Zero.
        writer.WriteAttributeString("TargetGUID",
            (ulong) (this.TargetArmy == null ? GameEntityGUID.Zero : this.TargetArmy.GUID));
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
        // The parameters must hold at least one element. Anything that is not an Army leaves
        // TargetArmy null, which fails the mission at the next TryGetArmyData.
        this.TargetArmy = parameters[0] as Army;
    }

    /// <summary>
    ///     This method is called by the commander when the commander is released and the commander mission is active.
    /// </summary>
    public override void Release()
    {
        base.Release();
        this.TargetArmy = null;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Returns true when an army is already bound. Otherwise it scans every army of the empire for
    /// the one nearest the target and binds it. When no army qualifies it returns false without
    /// touching Completion.
    /// </summary>
    protected override bool TryGetArmyData()
    {
        //Check Target
        if (this.TargetArmy == null)
        {
            this.Completion = AICommanderMissionCompletion.Fail;
            return false;
        }

        // An army bound earlier is kept, so the nearest-army search runs only until one army has
        // been assigned.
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
            // Armies without AI data, or already serving any commander mission, are skipped so
            // that one army never holds two missions.
            if (!this.aiDataRepository.TryGetAIData(department.Armies[i].GUID, out aiData) ||
                aiData.CommanderMission != null)
            {
                continue;
            }
            float distance = worldPositionningService.GetDistance(department.Armies[i].WorldPosition,
                this.TargetArmy.WorldPosition);
            // Strict less-than keeps the first of equally distant armies. Distances 7, 3 and 3
            // select the second army.
            if (!(distance < shortestDistance))
            {
                continue;
            }

            shortestDistance = distance;
            selectedAIDataArmyGUID = department.Armies[i].GUID;
            selectedAIData = aiData;
        }

        // Zero marks "nothing found". The mission is assigned to the AI data and its GUID recorded
        // only when some army qualified.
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

        // The parameters are cleared first, so a failed attempt leaves nothing behind from an
        // earlier call.
        this.ArmyMissionParameters.Clear();
        AIData_Army aiData = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
        if (aiData == null || aiData.Army == null)
        {
            return false;
        }


        List<object> parameters = new List<object>();

        // The target army is the only instruction parameter handed to the "AttackArmy" army
        // mission.
        parameters.Add(this.TargetArmy);

        if (this.TryCreateArmyMission(this.AIDataArmyGUID, "AttackArmy", parameters))
        {
            return true;
        }

        return false;
    }

    protected override void Running()
    {
        // Losing the army's AI data or its army mission interrupts the commander mission instead
        // of failing it.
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
        // A target missing from the repository counts as success, meaning the target army no
        // longer exists.
        if (!gameEntityRepositoryService.TryGetValue(this.TargetArmy.GUID, out entity))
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
                // These four codes concern reaching or moving to a position. They reset the army
                // mission and stop this mission ticking instead of failing it. Any other error
                // code fails the commander mission.
                if ((errorCode != AIArmyMission.AIArmyMissionErrorCode.DestinationNotReached) &&
                    (errorCode != AIArmyMission.AIArmyMissionErrorCode.NoMovementPoint) &&
                    (errorCode != AIArmyMission.AIArmyMissionErrorCode.PathNotFound) &&
                    (errorCode != AIArmyMission.AIArmyMissionErrorCode.NoSavingPosition))
                {
                    this.Completion = AICommanderMissionCompletion.Fail;
                    break;
                }

                this.State = TickableState.NoTick;
                aiData.ArmyMission.Reset();
                break;

            case AIArmyMission.AIArmyMissionCompletion.Success:
                // A successful army mission is reset and the commander mission goes back to
                // Initializing instead of ending. So reaching the target alone never completes it.
                aiData.ArmyMission.Reset();
                this.Completion = AICommanderMissionCompletion.Initializing;
                break;
        }
    }

    protected override void Pending()
    {
        // Pending switches straight to Running and sets the tick state to NoTick in the same call.
        this.Completion = AICommanderMissionCompletion.Running;
        this.State = TickableState.NoTick;
    }
    #endregion
}
