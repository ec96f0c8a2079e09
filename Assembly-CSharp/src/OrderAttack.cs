/*
 * Builds an attack order from an empire index and two checked entity identifiers, and writes it to
 * or reads it from a binary stream. Pack and Unpack must keep the same field order after the base
 * order's data: attacker, defender and encounter as 64-bit values, then the instant flag.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System;
using System.IO;

public class OrderAttack : Order
{
    public static StaticString AuthenticationPath = (StaticString)"DepartmentOfDefense/OrderAttack";

    /// <summary>
    /// Throws ArgumentException before any property is set if either identifier is invalid. Nothing
    /// compares the two identifiers, so an entity can be named as both attacker and defender.
    /// </summary>
    public OrderAttack(int empireIndex, GameEntityGUID attackerGuid, GameEntityGUID defenderGuid) : base(empireIndex)
    {
        if (!attackerGuid.IsValid)
        {
            throw new ArgumentException("attackerGuid: game entity guid is not valid.");
        }
        if (!defenderGuid.IsValid)
        {
            throw new ArgumentException("defenderGuid: game entity guid is not valid.");
        }

        this.AttackerGUID = attackerGuid;
        this.DefenderGUID = defenderGuid;

        this.Instant = false;
    }

    [Flow(Control.SetByClient)]
    public GameEntityGUID AttackerGUID { get; set; }

    [Flow(Control.SetByClient)]
    public GameEntityGUID DefenderGUID { get; set; }

    [Flow(Control.SetByClient | Control.SetByServer)]
    public GameEntityGUID EncounterGUID { get; set; }

    [Flow(Control.SetByClient | Control.SetByServer)] 
    public bool Instant { get; set; }

    /// <summary>
    /// Every instance returns the shared static path, so reassigning AuthenticationPath changes it
    /// for all attack orders.
    /// </summary>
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
        // Each identifier is written as an unsigned 64-bit value to match ReadUInt64 in Unpack.
        writer.Write((ulong)AttackerGUID);
        writer.Write((ulong)DefenderGUID);
        writer.Write((ulong)EncounterGUID);
        writer.Write(Instant);
    }

    public override string ToString()
    {
        return base.ToString()
            + string.Format(", attacker guid: {0:X8}, defender guid: {1:X8}, encounter guid: {2:X8}",
                AttackerGUID, DefenderGUID, EncounterGUID);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.AttackerGUID = (GameEntityGUID)reader.ReadUInt64();
        this.DefenderGUID = (GameEntityGUID)reader.ReadUInt64();
        this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
        this.Instant = reader.ReadBoolean();
    }
}
