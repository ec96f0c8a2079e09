/*
 * Attack action for one unit, extending the shared unit action record with a target unit and a
 * target cell. Damage, DefenseReduction and IsRanged are computed on every read by scanning the
 * base class's UnitActionsInstructions, so they reflect whatever entries are attached at that
 * moment. PostUnitActionsInstructions are not scanned. Pack and Unpack add the target fields after
 * the base layout.
 */
using System;
using System.IO;

public class UnitActionAttackInstruction : UnitActionInstruction
{
    public UnitActionAttackInstruction(GameEntityGUID unitGUID)
        : base(UnitActionInstruction.UnitActionType.Attack, unitGUID)
    {
    }

    /// <summary>
    /// Sums Damage over every BattleEffectUpdateInstruction in every entry's ReportInstructions,
    /// skipping other instruction types and null arrays. Example: entries holding effects with
    /// Damage 5 and 3 plus one unrelated instruction give 8. With no effects the result is 0.
    /// </summary>
    public float Damage
    {
        get
        {
            float damage = 0f;
            if (this.UnitActionsInstructions != null)
            {
                for (int i = 0; i < this.UnitActionsInstructions.Count; i++)
                {
                    UnitActionInstruction.UnitActionInstructions unitActionInstructions = this.UnitActionsInstructions[i];
                    if (unitActionInstructions.ReportInstructions != null)
                    {
                        for (int j = 0; j < unitActionInstructions.ReportInstructions.Length; j++)
                        {
                            IUnitReportInstruction unitReportInstruction = unitActionInstructions.ReportInstructions[j];
                            BattleEffectUpdateInstruction battleEffectUpdateInstruction = unitReportInstruction as BattleEffectUpdateInstruction;
                            if (battleEffectUpdateInstruction != null)
                            {
                                damage += battleEffectUpdateInstruction.Damage;
                            }
                        }
                    }
                }
            }
            return damage;
        }
    }

    /// <summary>
    /// Same scan as Damage, but it sums DefenseReduction instead.
    /// </summary>
    public float DefenseReduction
    {
        get
        {
            float defenseReduction = 0f;
            if (this.UnitActionsInstructions != null)
            {
                for (int i = 0; i < this.UnitActionsInstructions.Count; i++)
                {
                    UnitActionInstruction.UnitActionInstructions unitActionInstructions = this.UnitActionsInstructions[i];
                    if (unitActionInstructions.ReportInstructions != null)
                    {
                        for (int j = 0; j < unitActionInstructions.ReportInstructions.Length; j++)
                        {
                            IUnitReportInstruction unitReportInstruction = unitActionInstructions.ReportInstructions[j];
                            BattleEffectUpdateInstruction battleEffectUpdateInstruction = unitReportInstruction as BattleEffectUpdateInstruction;
                            if (battleEffectUpdateInstruction != null)
                            {
                                defenseReduction += battleEffectUpdateInstruction.DefenseReduction;
                            }
                        }
                    }
                }
            }
            return defenseReduction;
        }
    }

    /// <summary>
    /// Returns true as soon as any entry's BattleAction is a BattleActionUnit with Range above 1.
    /// Entries with Range 1, with non-unit actions or with no action leave the result false.
    /// </summary>
    public bool IsRanged
    {
        get
        {
            if (this.UnitActionsInstructions != null)
            {
                for (int i = 0; i < this.UnitActionsInstructions.Count; i++)
                {
                    if (this.UnitActionsInstructions[i].BattleAction != null)
                    {
                        BattleActionUnit battleActionUnit = this.UnitActionsInstructions[i].BattleAction as BattleActionUnit;
                        if (battleActionUnit != null)
                        {
                            if (battleActionUnit.Range > 1)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
    }

    public GameEntityGUID TargetUnitGUID
    {
        get;
        set;
    }

    public WorldPosition TargetWorldPosition
    {
        get;
        set;
    }

    /// <summary>
    /// Writes the base record first, then the target GUID as a 64-bit value, then the target row
    /// and column. Unpack reads them back in this order.
    /// </summary>
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((ulong)TargetUnitGUID);
        writer.Write(TargetWorldPosition.Row);
        writer.Write(TargetWorldPosition.Column);
    }

    public override string ToString()
    {
        // Header line with the type, the target and the summed damage. The base class appends the
        // nested instruction listing after it.
        string description = string.Format("                {0}: Target {1:X8} Damage={2}", this.Type, TargetUnitGUID, this.Damage);
        description += base.ToString();
        return description;
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        TargetUnitGUID = (GameEntityGUID)reader.ReadUInt64();
        // C# evaluates arguments left to right, so the first 16-bit read is the row and the second
        // is the column, matching Pack.
        TargetWorldPosition = new WorldPosition(reader.ReadInt16(), reader.ReadInt16());
    }
}
