/*
 * Carries one empire index in an Order under "GameServer/OrderEliminateEmpire", flagged for
 * Planning flow. Pack writes it as a 32-bit integer after the base fields. Unpack reads it back
 * with ReadInt32 and does not check its range.
 */
using System.IO;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderEliminateEmpire : Order
{
    public OrderEliminateEmpire(int empireIndex)
    {
        this.EmpireIndex = empireIndex;
    }

    public static global::Cyrotor.StaticString AuthenticationPath = new global::Cyrotor.StaticString("GameServer/OrderEliminateEmpire");

    [Order.Flow(Order.Control.Planning)]
    public int EmpireIndex { get; set; }

    public override global::Cyrotor.StaticString Path
    {
        get
        {
            return OrderEliminateEmpire.AuthenticationPath;
        }
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.EmpireIndex);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.EmpireIndex = reader.ReadInt32();
    }
}
