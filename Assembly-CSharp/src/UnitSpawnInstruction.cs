/*
 * Records where a unit spawned: its GUID and a grid position. Pack writes the GUID as a 64-bit
 * value followed by the row and column. Unpack reads the same fields back, taking the row and
 * column as 16-bit integers. Both methods are virtual so a derived type can extend the layout.
 */
using System;
using System.IO;

public class UnitSpawnInstruction : IReportInstruction, IUnitReportInstruction
{
    public GameEntityGUID UnitGUID { get; private set; }

    public WorldPosition SpawnPosition { get; set; }

    public UnitSpawnInstruction(GameEntityGUID unitGUID)
    {
        this.UnitGUID = unitGUID;
    }

    public virtual void Pack(BinaryWriter writer)
    {
        if (writer == null)
        {
            throw new ArgumentNullException("writer");
        }
        writer.Write((ulong)UnitGUID);
        writer.Write(SpawnPosition.Row);
        writer.Write(SpawnPosition.Column);
    }

    public virtual void Unpack(BinaryReader reader)
    {
        if (reader == null)
        {
            throw new ArgumentNullException("reader");
        }
        UnitGUID = (GameEntityGUID)reader.ReadUInt64();
        short row = reader.ReadInt16();
        short column = reader.ReadInt16();
        SpawnPosition = new WorldPosition(row, column);
    }
}
