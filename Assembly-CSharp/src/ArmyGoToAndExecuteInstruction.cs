/*
 * Moves an army to a destination and, on arriving there, runs a named army action from the
 * ArmyAction database. The action gets the target entity when a valid target GUID was given, and
 * no arguments otherwise. The target is looked up by GUID on first use and cached, and the target
 * GUID, then the action name, are written to and read from XML after the base data.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System.Collections.Generic;

public class ArmyGoToAndExecuteInstruction : ArmyGoToInstruction, IXmlSerializable
{
    /// <summary>
    /// Cache filled by ActionTarget; it stays null while the GUID resolves to nothing.
    /// </summary>
    private IGameEntityWithWorldPosition actionTarget;

    public ArmyGoToAndExecuteInstruction(GameEntityGUID armyGuid, StaticString armyActionName, GameEntityGUID targetGuid) : base(armyGuid)
    {
        this.ActionTargetGUID = targetGuid;
        this.ArmyActionName = armyActionName;
    }

    protected ArmyGoToAndExecuteInstruction()
    {
    }

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
        this.ActionTargetGUID = reader.ReadElementString<ulong>("ActionTargetGuid");
        this.ArmyActionName = reader.ReadElementString("ArmyAction");
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
        writer.WriteElementString<ulong>("ActionTargetGuid", this.ActionTargetGUID);
        writer.WriteElementString<StaticString>("ArmyAction", this.ArmyActionName);
    }

    public StaticString ArmyActionName { get; set; }

    public GameEntityGUID ActionTargetGUID { get; private set; }

    protected IGameEntityWithWorldPosition ActionTarget
    {
        get
        {
            if (this.actionTarget == null)
            {
                IGameService service = Services.GetService<IGameService>();
                IGameEntityRepositoryService gameEntityRepositoryService = service.Game.Services.GetService<IGameEntityRepositoryService>();
                IGameEntity gameEntity;
                if (gameEntityRepositoryService.TryGetValue(this.ActionTargetGUID, out gameEntity))
                {
                    this.actionTarget = (gameEntity as IGameEntityWithWorldPosition);
                }
            }

            return this.actionTarget;
        }
    }

    protected override void OnStopMoving()
    {
        base.OnStopMoving();
        // Stopping anywhere other than the path's destination does nothing.
        if (this.Army.WorldPosition == this.WorldPath.Destination)
        {
            IDatabase<ArmyAction> database = Databases.GetDatabase<ArmyAction>(false);
            ArmyAction armyAction = database.GetValue(this.ArmyActionName);
            // If the database has no action with this name, nothing runs.
            if (armyAction != null)
            {
                List<StaticString> failureFlags = new List<StaticString>();
                if (this.ActionTargetGUID.IsValid)
                {
                    // Evaluating ActionTarget here fills the actionTarget field, which the Execute
                    // call below then passes.
                    if (armyAction.CanExecute(this.Army, ref failureFlags, new object[] { this.ActionTarget }))
                    {
                        armyAction.Execute(this.Army, this.Empire.PlayerControllers.Server, new object[]
                        {
                            this.actionTarget
                        });
                    }
                }
                else if (armyAction.CanExecute(this.Army, ref failureFlags, new object[0]))
                {
                    // Without a valid target GUID, the action is checked and run with an empty
                    // argument list.
                    armyAction.Execute(this.Army, this.Empire.PlayerControllers.Server, new object[0]);
                }
            }
        }
    }
}
