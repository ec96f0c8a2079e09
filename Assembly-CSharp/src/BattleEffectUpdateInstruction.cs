/*
 * Reports one battle effect's change on a unit, with its damage, defense reduction, criticality,
 * cumulability, rounds, target and realization settings, and serializes it to a binary stream. The
 * stream carries no field tags, so Pack and Unpack must handle the same fields in the same order
 * and widths.
 */
using System;
using System.IO;

using Cyrotor;

public class BattleEffectUpdateInstruction : IReportInstruction, IUnitReportInstruction
{
    public BattleEffectUpdateInstruction(GameEntityGUID unitGUID)
    {
        this.UnitGUID = unitGUID;
    }

    public StaticString BattleEffectName { get; set; }
    public BattleEffect.State BattleEffectState { get; set; }
    public Boolean Critical { get; set; }
    public Single Damage { get; set; }
    public Single DefenseReduction { get; set; }
    public Boolean IsBeginning { get; set; }
    public Boolean IsCumulable { get; set; }
    public BattleEffect.BattleEffectRealizationApplicationMethod RealizationApplicationMethod { get; set; }
    public String RealizationApplicationData { get; set; }
    public bool RealizationApplicationIgnoreTarget { get; set; }
    public Int32 RemainingRound { get; set; }
    public Int32 RoundDuration { get; set; }
    public GameEntityGUID TargetGUID { get; set; }
    public WorldPosition TargetWorldPosition { get; set; }
    public GameEntityGUID UnitGUID { get; private set; }

    public void Pack(BinaryWriter writer)
    {
        writer.Write(this.BattleEffectName.ToString());
        writer.Write((Int32)this.BattleEffectState);
        // Damage and DefenseReduction are Single values of four bytes each.
        writer.Write(this.Damage);
        writer.Write(this.DefenseReduction);
        writer.Write(this.IsBeginning);
        writer.Write(this.IsCumulable);
        writer.Write(this.RemainingRound);
        writer.Write(this.RoundDuration);
        writer.Write((UInt64)this.TargetGUID);
        // Row and Column are written separately. Unpack reads them back as two Int16 values and
        // rebuilds the WorldPosition from them.
        writer.Write(this.TargetWorldPosition.Row);
        writer.Write(this.TargetWorldPosition.Column);
        writer.Write((UInt64)this.UnitGUID);
        // Critical and the realization fields come after UnitGUID, so any added field must go in
        // the same place on both sides.
        writer.Write(this.Critical);
        writer.Write((Int32)this.RealizationApplicationMethod);
        // BinaryWriter.Write(string) throws on null, so RealizationApplicationData must be set
        // before packing.
        writer.Write(this.RealizationApplicationData);
        writer.Write(this.RealizationApplicationIgnoreTarget);
    }

    public override string ToString()
    {
        return string.Format("{0}: {1} {3} on target {5} state={2} remaining round={4} damages={6} defenseReduction={7}",
            base.GetType(), this.BattleEffectName, this.BattleEffectState, this.IsBeginning ? "is beginning" : "update",
            this.RemainingRound, this.TargetGUID.IsValid ? this.TargetGUID.ToString() : this.TargetWorldPosition.ToString(),
            this.Damage, this.DefenseReduction);
    }

    public void Unpack(BinaryReader reader)
    {
        this.BattleEffectName = reader.ReadString();
        this.BattleEffectState = (BattleEffect.State)reader.ReadInt32();
        this.Damage = reader.ReadSingle();
        this.DefenseReduction = reader.ReadSingle();
        this.IsBeginning = reader.ReadBoolean();
        this.IsCumulable = reader.ReadBoolean();
        this.RemainingRound = reader.ReadInt32();
        this.RoundDuration = reader.ReadInt32();
        this.TargetGUID = reader.ReadUInt64();
        // Row is read before Column, matching the write order.
        this.TargetWorldPosition = new WorldPosition(reader.ReadInt16(), reader.ReadInt16());
        this.UnitGUID = reader.ReadUInt64();
        this.Critical = reader.ReadBoolean();
        // Enum values are read as Int32 and cast back, so their numbering must match between
        // writer and reader.
        this.RealizationApplicationMethod = (BattleEffect.BattleEffectRealizationApplicationMethod)reader.ReadInt32();
        this.RealizationApplicationData = reader.ReadString();
        this.RealizationApplicationIgnoreTarget = reader.ReadBoolean();
    }
}
