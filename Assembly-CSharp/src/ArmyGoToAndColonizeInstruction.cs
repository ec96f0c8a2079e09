/*
 * Moves an army to a destination and, when it stops there, posts a colonize order with the stored
 * army action name. The action name is saved in XML as the ArmyAction element, after the base
 * data.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Linq;

public class ArmyGoToAndColonizeInstruction : ArmyGoToInstruction, IXmlSerializable
{
    public ArmyGoToAndColonizeInstruction(Army army, StaticString armyActionName) : base(army.GUID)
    {
        this.ArmyActionName = armyActionName;
    }

    protected ArmyGoToAndColonizeInstruction()
    {
    }

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
        this.ArmyActionName = reader.ReadElementString("ArmyAction");
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
        writer.WriteElementString<StaticString>("ArmyAction", this.ArmyActionName);
    }

    public StaticString ArmyActionName { get; set; }

    protected override void OnStopMoving()
    {
        base.OnStopMoving();
        // A cancelled move, an army that can't be found or is locked, or a stop short of the
        // path's destination posts nothing.
        if (this.IsMoveCancelled)
        {
            return;
        }
        IGameService service = Services.GetService<IGameService>();
        IGameEntityRepositoryService gameEntityRepositoryService = service.Game.Services.GetService<IGameEntityRepositoryService>();
        IGameEntity gameEntity;
        if (gameEntityRepositoryService.TryGetValue(this.ArmyGUID, out gameEntity))
        {
            Army army = gameEntity as Army;
            if (army.IsLocked)
            {
                return;
            }
            // Colonizing requires the army to stand exactly on the path's destination.
            if (army.WorldPosition == this.WorldPath.Destination)
            {
                OrderColonize orderColonize = new OrderColonize(this.Empire.Index, this.ArmyGUID, this.ArmyActionName);
                this.Empire.PlayerControllers.Server.PostOrder(orderColonize);
            }
        }
    }
}
