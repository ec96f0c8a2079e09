/*
 * Carries one encounter GUID in an Order under "GameServer/OrderDestroyEncounter", and the
 * property is flagged with Planning flow control. Pack writes the GUID as a 64-bit value after the
 * base fields, and Unpack reads it back from the same position.
 */
using System.IO;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderDestroyEncounter : Order
{
    public OrderDestroyEncounter(GameEntityGUID guid)
    {
        this.EncounterGUID = guid;
    }

    public static global::Cyrotor.StaticString AuthenticationPath = new global::Cyrotor.StaticString("GameServer/OrderDestroyEncounter");

    [Order.Flow(Order.Control.Planning)]
    public GameEntityGUID EncounterGUID { get; set; }

    public override global::Cyrotor.StaticString Path
    {
        get
        {
            return OrderDestroyEncounter.AuthenticationPath;
        }
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((ulong)this.EncounterGUID);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
    }
}
