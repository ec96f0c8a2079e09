/*
 * Records that a unit's targeting intention changed, or that it was cleared when the intention
 * passed in is null. A private flag remembers whether an intention is present. Pack writes the
 * unit GUID and that flag, and writes the intention's own payload only when the flag is set.
 * Unpack mirrors this, creating a new UnitTargetingIntention only when the flag it reads is true.
 */
using System;
using System.IO;

public class UnitTargetingIntentionChangedInstruction : IReportInstruction, IUnitReportInstruction
{
    /// <summary>
    /// Set from intention != null at construction and from the stream in Unpack. Pack and ToString
    /// test this flag rather than TargetingIntention.
    /// </summary>
    private bool targetingIntentionEnabled;

    public UnitTargetingIntention TargetingIntention { get; private set; }

    public GameEntityGUID UnitGUID { get; private set; }

    public UnitTargetingIntentionChangedInstruction(GameEntityGUID unitGUID, UnitTargetingIntention intention)
    {
        this.TargetingIntention = intention;
        this.UnitGUID = unitGUID;
        this.targetingIntentionEnabled = intention != null;
    }

    public void Pack(BinaryWriter writer)
    {
        if (writer == null)
        {
            throw new ArgumentNullException("writer");
        }
        writer.Write((ulong)this.UnitGUID);
        writer.Write(this.targetingIntentionEnabled);
        if (this.targetingIntentionEnabled)
        {
            this.TargetingIntention.Pack(writer);
        }
    }

    public override string ToString()
    {
        string description = base.ToString();
        // With no intention, only the runtime type's full name is printed.
        if (this.targetingIntentionEnabled)
        {
            description += string.Format(" {0}", this.TargetingIntention.ToString());
        }
        return description;
    }

    public void Unpack(BinaryReader reader)
    {
        if (reader == null)
        {
            throw new ArgumentNullException("reader");
        }
        this.UnitGUID = reader.ReadUInt64();
        this.targetingIntentionEnabled = reader.ReadBoolean();
        if (this.targetingIntentionEnabled)
        {
            this.TargetingIntention = new UnitTargetingIntention();
            this.TargetingIntention.Unpack(reader);
        }
    }
}
