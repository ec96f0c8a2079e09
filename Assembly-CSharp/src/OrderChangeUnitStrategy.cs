/*
 * Carries a strategy name for one unit of a contender in an encounter, as a replicated Order under
 * "GameServer/OrderChangeUnitStrategy". The constructor rejects any invalid GUID and a null or
 * empty strategy before it stores anything, so a constructed instance holds only checked values.
 * Pack and Unpack exchange the three GUIDs as 64-bit values and the strategy as a string. They do
 * so in encounter, contender, unit, strategy order.
 */
using System;
using System.IO;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderChangeUnitStrategy : Order
{
    public OrderChangeUnitStrategy(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid, GameEntityGUID unitGUID, global::Cyrotor.StaticString strategy)
    {
        // The checks run in parameter order, so when several arguments are bad, the
        // ArgumentException names the first one.
        if (!encounterGuid.IsValid)
        {
            throw new ArgumentException("Game entity guid is not valid.", "encounterGuid");
        }
        if (!contenderGuid.IsValid)
        {
            throw new ArgumentException("Game entity guid is not valid.", "contenderGuid");
        }
        if (!unitGUID.IsValid)
        {
            throw new ArgumentException("Game entity guid is not valid.", "unitGUID");
        }
        if (global::Cyrotor.StaticString.IsNullOrEmpty(strategy))
        {
            throw new ArgumentException("The strategy is not valid.", "strategy");
        }
        this.ContenderGUID = contenderGuid;
        this.EncounterGUID = encounterGuid;
        this.UnitGUID = unitGUID;
        this.Strategy = strategy;
    }

    public static global::Cyrotor.StaticString AuthenticationPath = new global::Cyrotor.StaticString("GameServer/OrderChangeUnitStrategy");

    [Order.Flow(Order.Control.Replication)]
    public global::Cyrotor.StaticString Strategy { get; private set; }

    [Order.Flow(Order.Control.Replication)]
    public GameEntityGUID ContenderGUID { get; private set; }

    [Order.Flow(Order.Control.Replication)]
    public GameEntityGUID EncounterGUID { get; set; }

    public override global::Cyrotor.StaticString Path
    {
        get
        {
            return OrderChangeUnitStrategy.AuthenticationPath;
        }
    }

    [Order.Flow(Order.Control.Replication)]
    public GameEntityGUID UnitGUID { get; private set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        if (writer == null)
        {
            throw new ArgumentNullException("writer");
        }
        // This write order is encounter, contender, unit, then strategy, which is not the order
        // the constructor assigns them in. Unpack must follow this order.
        writer.Write((ulong)this.EncounterGUID);
        writer.Write((ulong)this.ContenderGUID);
        writer.Write((ulong)this.UnitGUID);
        writer.Write(this.Strategy.ToString());
    }

    public override string ToString()
    {
        // Appends the encounter GUID, the strategy name and the unit GUID to the base description.
        return base.ToString() + string.Format(", encounter guid: {0:X8} battle strategy name: {1} for unit {2}.", this.EncounterGUID, this.Strategy, this.UnitGUID);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        if (reader == null)
        {
            throw new ArgumentNullException("reader");
        }
        this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
        this.ContenderGUID = (GameEntityGUID)reader.ReadUInt64();
        this.UnitGUID = (GameEntityGUID)reader.ReadUInt64();
        this.Strategy = (global::Cyrotor.StaticString)reader.ReadString();
    }
}
