/*
 * Carries one unit property change of a battle report and writes it to, or reads it from, a binary
 * stream. Pack and Unpack use the same field order: unit GUID as a 64-bit integer, then property
 * name, then value as a single-precision float, so the two must change together.
 */
using Cyrotor;
using System;
using System.IO;

/// <summary>
/// A battle report instruction that sets a property of a unit (its base value) to a new value.
/// </summary>
public class SimulationPropertyChangeInstruction : IReportInstruction, IReportSimulationInstruction, IUnitReportInstruction
{
    public SimulationPropertyChangeInstruction(GameEntityGUID unit)
    {
        this.UnitGUID = unit;
    }

    public StaticString PropertyName { get; set; }

    public GameEntityGUID UnitGUID { get; private set; }

    public float Value { get; set; }

    public void Pack(BinaryWriter writer)
    {
        if (writer == null)
        {
            throw new ArgumentNullException("writer");
        }
        writer.Write((ulong)this.UnitGUID);
        writer.Write(this.PropertyName);
        writer.Write(this.Value);
    }

    public override string ToString()
    {
        return string.Format("{0}: {1}={2}.", base.GetType(), this.PropertyName, this.Value);
    }

    public void Unpack(BinaryReader reader)
    {
        if (reader == null)
        {
            throw new ArgumentNullException("reader");
        }
        // This overwrites the GUID given to the constructor, so an unpacked instance takes its
        // unit from the stream.
        this.UnitGUID = (GameEntityGUID)reader.ReadUInt64();
        this.PropertyName = reader.ReadString();
        this.Value = reader.ReadSingle();
    }
}
