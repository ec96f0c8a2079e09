/*
 * Carries a list of units as two parallel arrays, design barcodes and entity GUIDs, under
 * "GameServer/OrderReplicateMarketplaceUnits". The constructor fills both arrays from the list, so
 * index i of each array refers to the same unit. Pack writes one count followed by interleaved
 * barcode and GUID pairs. Unpack checks the count with ReadCount, allocates both arrays and reads
 * the pairs back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderReplicateMarketplaceUnits : Order
{
    public OrderReplicateMarketplaceUnits(List<Unit> units)
    {
        if (units == null)
        {
            throw new ArgumentNullException("units");
        }
        this.Barcodes = new ulong[units.Count];
        this.GameEntityGUIDs = new ulong[units.Count];
        for (int i = 0; i < units.Count; i++)
        {
            // Each unit needs a UnitDesign: the barcode comes from the design and the GUID from
            // the unit itself.
            this.Barcodes[i] = units[i].UnitDesign.Barcode;
            this.GameEntityGUIDs[i] = (ulong)units[i].GUID;
        }
    }

    public static global::Cyrotor.StaticString AuthenticationPath = new global::Cyrotor.StaticString("GameServer/OrderReplicateMarketplaceUnits");

    [Order.Flow(Order.Control.Replication)]
    public ulong[] Barcodes { get; private set; }

    [Order.Flow(Order.Control.Replication)]
    public ulong[] GameEntityGUIDs { get; private set; }

    public override global::Cyrotor.StaticString Path
    {
        get
        {
            return OrderReplicateMarketplaceUnits.AuthenticationPath;
        }
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        // Only the length of Barcodes is written, and the GameEntityGUIDs array is read at the
        // same indices, so both arrays must have the same length, as the constructor and Unpack
        // make them.
        writer.Write(this.Barcodes.Length);
        for (int i = 0; i < this.Barcodes.Length; i++)
        {
            writer.Write(this.Barcodes[i]);
            writer.Write(this.GameEntityGUIDs[i]);
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        // Each entry is two 8-byte values, so 16 bytes per unit bounds the count; for example, 48
        // remaining bytes allow at most 3 units.
        int unitCount = OrderReplicateMarketplaceUnits.ReadCount(reader, 16);
        this.Barcodes = new ulong[unitCount];
        this.GameEntityGUIDs = new ulong[unitCount];
        for (int i = 0; i < unitCount; i++)
        {
            this.Barcodes[i] = reader.ReadUInt64();
            this.GameEntityGUIDs[i] = reader.ReadUInt64();
        }
    }

    /// <summary>
    /// Rejects a negative count, and on a seekable stream a count larger than the remaining bytes
    /// divided by elementSize. It returns the count unchanged otherwise.
    /// </summary>
    private static int ReadCount(BinaryReader reader, int elementSize)
    {
        int count = reader.ReadInt32();
        if (count < 0)
        {
            throw new InvalidDataException("Invalid element count.");
        }
        Stream stream = reader.BaseStream;
        if (stream.CanSeek && count > (stream.Length - stream.Position) / elementSize)
        {
            throw new EndOfStreamException();
        }
        return count;
    }
}
