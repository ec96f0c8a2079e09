/*
 * Carries an empire index and a minor empire index under "GameServer/OrderPacifyMinorFaction",
 * both flagged for Planning flow. Pack writes the minor index first and the empire index second,
 * which is the reverse of the constructor's parameters. Unpack must read them in that same
 * minor-then-empire order.
 */
using System.IO;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderPacifyMinorFaction : Order
{
    public OrderPacifyMinorFaction(int empireIndex, int minorEmpireIndex)
    {
        this.MinorEmpireIndex = minorEmpireIndex;
        this.EmpireIndex = empireIndex;
    }

    public static global::Cyrotor.StaticString AuthenticationPath = new global::Cyrotor.StaticString("GameServer/OrderPacifyMinorFaction");

    public override global::Cyrotor.StaticString Path
    {
        get
        {
            return OrderPacifyMinorFaction.AuthenticationPath;
        }
    }

    [Order.Flow(Order.Control.Planning)]
    public int MinorEmpireIndex { get; private set; }

    [Order.Flow(Order.Control.Planning)]
    public int EmpireIndex { get; private set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.MinorEmpireIndex);
        writer.Write(this.EmpireIndex);
    }

    public override string ToString()
    {
        // Only the minor empire index is added to the base text.
        return base.ToString() + string.Format(", minor empire index: {0}", this.MinorEmpireIndex);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.MinorEmpireIndex = reader.ReadInt32();
        this.EmpireIndex = reader.ReadInt32();
    }
}
