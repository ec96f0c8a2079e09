/*
 * Order, sent from server to client, that opens an encounter tied to a city by adding the city's
 * identifier to the attacker, defender, instant and simulated fields of the base encounter order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderCreateCityAssaultEncounter : OrderCreateEncounter
{
    public OrderCreateCityAssaultEncounter(GameEntityGUID encounterGuid, GameEntityGUID attackerGUID, GameEntityGUID defenderGUID, GameEntityGUID cityGuid, bool instant, bool simulated = false) : base(encounterGuid, attackerGUID, defenderGUID, instant, simulated)
    {
        this.CityGUID = cityGuid;
    }

    public static StaticString AuthenticationPath = new StaticString("GameServer/OrderCreateCityAssaultEncounter");

    [Order.Flow(Order.Control.ServerToClient)]
    public GameEntityGUID CityGUID { get; set; }

    public override StaticString Path
    {
        get { return AuthenticationPath; }
    }

    #region IPackable Members

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        // Written last as a raw 64-bit value, so Unpack reads it back at the same position after
        // the base fields.
        writer.Write((ulong)this.CityGUID);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.CityGUID = (GameEntityGUID)reader.ReadUInt64();
    }

    #endregion
}
