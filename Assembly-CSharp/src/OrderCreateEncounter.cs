/*
 * An order asking for an encounter to be created between an attacker and a defender, carrying
 * their GUIDs plus instant and simulated flags. Pack and Unpack write and read these fields after
 * the base order data, in a fixed order both must keep: encounter GUID, contender count, each
 * contender GUID, then Simulated and Instant.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;

public class OrderCreateEncounter : Order
{
    public static Cyrotor.StaticString AuthenticationPath = @"GameServer/OrderCreateEncounter";

    public OrderCreateEncounter(GameEntityGUID encounterGuid, GameEntityGUID attackerGUID, GameEntityGUID defenderGUID, bool instant, bool simulated = false)
    {
        this.EncounterGUID = encounterGuid;
        // The attacker is always stored first and the defender second, so an order built here
        // holds exactly two contender GUIDs.
        this.ContenderGUIDs = new GameEntityGUID[] { attackerGUID, defenderGUID };
        this.Instant = instant;
        this.Simulated = simulated;
    }

    [Order.Flow(Order.Control.ReferentialIntegrity)]
    public GameEntityGUID[] ContenderGUIDs { get; set; }

    [Order.Flow(Order.Control.ReferentialIntegrity)]
    public GameEntityGUID EncounterGUID { get; set; }

    [Order.Flow(Order.Control.ReferentialIntegrity)]
    public bool Instant { get; set; }

    [Order.Flow(Order.Control.ReferentialIntegrity)]
    public bool Simulated { get; set; }

    /// <summary>
    /// Every instance returns the same shared path constant.
    /// </summary>
    public override Cyrotor.StaticString Path
    {
        get { return OrderCreateEncounter.AuthenticationPath; }
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write((ulong)this.EncounterGUID);
        // The count is written as a 32-bit int before the GUIDs, so Unpack knows how many 8-byte
        // values follow.
        writer.Write(this.ContenderGUIDs.Length);
        for (int i = 0; i < this.ContenderGUIDs.Length; i++)
        {
            writer.Write((ulong)this.ContenderGUIDs[i]);
        }
        // Simulated comes before Instant, the reverse of their declaration order; Unpack reads
        // them in the same order.
        writer.Write(this.Simulated);
        writer.Write(this.Instant);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
        Int32 contenderCount = reader.ReadInt32();
        // A negative count is rejected as bad data before anything is allocated.
        if (contenderCount < 0)
        {
            throw new InvalidDataException("Invalid contender count.");
        }

        // On seekable streams, rejects counts larger than the remaining bytes could hold as 8-byte
        // GUIDs; with 18 bytes left at most 2 fit, so a count of 3 throws before any read.
        if (reader.BaseStream.CanSeek && contenderCount > (reader.BaseStream.Length - reader.BaseStream.Position) / sizeof(ulong))
        {
            throw new EndOfStreamException();
        }

        List<GameEntityGUID> contenderGUIDs = new List<GameEntityGUID>();
        for (int i = 0; i < contenderCount; i++)
        {
            contenderGUIDs.Add((GameEntityGUID)reader.ReadUInt64());
        }
        this.ContenderGUIDs = contenderGUIDs.ToArray();
        this.Simulated = reader.ReadBoolean();
        this.Instant = reader.ReadBoolean();
    }
}
