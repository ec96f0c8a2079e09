/*
 * A network order that moves an attacking army to a route's destination and names the defender. It
 * adds the defender's GUID to the fields the base go-to order packs.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderGoToAndAttack : OrderGoTo
{
    public OrderGoToAndAttack(int empireIndex, GameEntityGUID attackerGuid, GameEntityGUID defenderGuid, WorldPath worldPath)
        : base(empireIndex, attackerGuid, worldPath.Destination)
    {
        this.DefenderGUID = defenderGuid;
    }

    public static StaticString AuthenticationPath = new StaticString("DepartmentOfTransportation/OrderGoToAndAttack");

    [Order.Flow(Order.Control.SetByClient)]
    public GameEntityGUID DefenderGUID { get; set; }

    public override StaticString Path
    {
        get
        {
            return AuthenticationPath;
        }
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write((ulong)DefenderGUID);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        // Unpack must read the base fields and then this 64-bit GUID in the same order Pack wrote
        // them, or every later field is misread.
        DefenderGUID = (GameEntityGUID)reader.ReadUInt64();
    }
}
