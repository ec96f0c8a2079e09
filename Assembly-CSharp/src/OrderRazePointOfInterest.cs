/*
 * Carries an empire index, an instigator GUID and a point-of-interest GUID in an Order whose path
 * is "GameClient/OrderRazePointOfInterest". Pack writes the instigator and point-of-interest GUIDs
 * as 64-bit values after the base fields. Unpack reads those two back in the same order.
 */
using System.IO;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderRazePointOfInterest : Order
{
    public OrderRazePointOfInterest(int empireIndex, GameEntityGUID instigatorGuid, GameEntityGUID pointOfInterestGUID)
    {
        this.EmpireIndex = empireIndex;
        this.InstigatorGUID = instigatorGuid;
        this.PointOfInterestGUID = pointOfInterestGUID;
    }

    /// <summary>
    /// This path starts with GameClient, while the other orders in this set use GameServer.
    /// </summary>
    public static global::Cyrotor.StaticString AuthenticationPath = new global::Cyrotor.StaticString("GameClient/OrderRazePointOfInterest");

    [Order.Flow(Order.Control.Replication)]
    public int EmpireIndex { get; private set; }

    [Order.Flow(Order.Control.Replication)]
    public GameEntityGUID InstigatorGUID { get; set; }

    public override global::Cyrotor.StaticString Path
    {
        get
        {
            return OrderRazePointOfInterest.AuthenticationPath;
        }
    }

    [Order.Flow(Order.Control.Replication)]
    public GameEntityGUID PointOfInterestGUID { get; set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((ulong)this.InstigatorGUID);
        writer.Write((ulong)this.PointOfInterestGUID);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.InstigatorGUID = (GameEntityGUID)reader.ReadUInt64();
        this.PointOfInterestGUID = (GameEntityGUID)reader.ReadUInt64();
    }
}
