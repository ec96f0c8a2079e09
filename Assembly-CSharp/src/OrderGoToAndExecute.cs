/*
 * Extends a go-to order with an army action name and a target entity, and carries both through
 * binary packing after the base order's own fields.
 */
using System;
using System.IO;

using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderGoToAndExecute : OrderGoTo
{
    [Order.Flow(Order.Control.Server)]
    public StaticString ArmyActionName { get; set; }
    [Order.Flow(Order.Control.Server)]
    public GameEntityGUID TargetGUID { get; set; }

    public static StaticString AuthenticationPath = "DepartmentOfTransportation/OrderGoToAndExecute";

    public OrderGoToAndExecute(Int32 empireIndex, GameEntityGUID armyGuid, StaticString armyActionName, WorldPosition destination, GameEntityGUID targetGuid)
        : base(empireIndex, armyGuid, destination)
    {
        this.ArmyActionName = armyActionName;
        this.TargetGUID = targetGuid;
    }

    public override void Pack(BinaryWriter writer)
    {
        // The base fields are written first and also read first in Unpack, so the two methods must
        // keep the same order.
        base.Pack(writer);
        writer.Write(this.ArmyActionName.ToString());
        writer.Write((UInt64)this.TargetGUID);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.ArmyActionName = reader.ReadString();
        this.TargetGUID = reader.ReadUInt64();
    }

    /// <summary>
    /// Returns the shared static path, so every instance reports the same value.
    /// </summary>
    public override StaticString Path { get { return AuthenticationPath; } }
}
