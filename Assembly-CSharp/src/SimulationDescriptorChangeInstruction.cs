/*
 * Records that a simulation descriptor is added to or removed from a unit. Pack writes the unit
 * GUID as a 64-bit value, the descriptor reference as a string and the action as one byte. Unpack
 * reads the same three fields back in order, rebuilding the reference from its string.
 */
using Cyrotor.Unity.Simulation;
using System;
using System.IO;


public class SimulationDescriptorChangeInstruction : IReportInstruction, IReportSimulationInstruction, IUnitReportInstruction
{
    public enum Action
    {
        Add,
        Remove,
    }

    public SimulationDescriptorReference DescriptorReference { get; set; }

    public SimulationDescriptorChangeInstruction.Action InstructionAction { get; set; }

    public GameEntityGUID UnitGUID { get; private set; }

    public SimulationDescriptorChangeInstruction(GameEntityGUID unit)
    {
        this.UnitGUID = unit;
    }

    public void Pack(BinaryWriter writer)
    {
        if (writer == null)
        {
            throw new ArgumentNullException("writer");
        }
        writer.Write((ulong)UnitGUID);
        writer.Write(DescriptorReference.ToString());
        writer.Write((byte)InstructionAction);
    }

    public override string ToString()
    {
        // The placeholders are out of order, so the action prints before the reference, e.g.
        // "TypeName: Add DescriptorReference=X.".
        return string.Format("{0}: {2} DescriptorReference={1}.", base.GetType(), DescriptorReference, InstructionAction);
    }

    public void Unpack(BinaryReader reader)
    {
        if (reader == null)
        {
            throw new ArgumentNullException("reader");
        }
        UnitGUID = (GameEntityGUID)reader.ReadUInt64();
        DescriptorReference = new SimulationDescriptorReference(reader.ReadString());
        InstructionAction = (SimulationDescriptorChangeInstruction.Action)reader.ReadByte();
    }
}
