/*
 * Defend action for one unit, recording the attacker's GUID and any strike-back attacks the
 * defender made. The strike backs are nested UnitActionAttackInstruction records, packed after the
 * base layout and the attacker GUID.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class UnitActionDefendInstruction : UnitActionInstruction
{
    public GameEntityGUID AttackerGUID { get; private set; }

    public UnitActionAttackInstruction[] StrikeBacks { get; set; }

    public UnitActionDefendInstruction(GameEntityGUID unitGUID, GameEntityGUID attackerGUID)
        : base(UnitActionInstruction.UnitActionType.Defend, unitGUID)
    {
        this.AttackerGUID = attackerGUID;
    }

    /// <summary>
    /// Layout after the base record: the attacker GUID, the strike-back count, then each strike
    /// back's own Pack output. No type names are written because Unpack always rebuilds strike
    /// backs as UnitActionAttackInstruction.
    /// </summary>
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((ulong)AttackerGUID);
        writer.Write(this.StrikeBacks.Length);
        for (int i = 0; i < this.StrikeBacks.Length; i++)
        {
            this.StrikeBacks[i].Pack(writer);
        }
    }

    public override string ToString()
    {
        string description = string.Format("                {0}", this.Type);
        description += base.ToString();
        // Each strike back is wrapped between Strikeback and End Strikeback markers. A null or
        // empty array adds nothing.
        if (this.StrikeBacks != null && this.StrikeBacks.Length > 0)
        {
            string strikeBacksText = string.Empty;
            for (int i = 0; i < this.StrikeBacks.Length; i++)
            {
                UnitActionAttackInstruction unitActionAttackInstruction = this.StrikeBacks[i];
                strikeBacksText += string.Format("\n                  ## Strikeback:\n  {0}\n                  ## End Strikeback", unitActionAttackInstruction);
            }
            description += strikeBacksText;
        }
        return description;
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        AttackerGUID = (GameEntityGUID)reader.ReadUInt64();
        int strikeBackCount = reader.ReadInt32();
        // A negative count is rejected before any strike back is read.
        if (strikeBackCount < 0)
        {
            throw new Exception("Invalid strike back count " + strikeBackCount);
        }
        List<UnitActionAttackInstruction> strikeBacks = new List<UnitActionAttackInstruction>();
        for (int i = 0; i < strikeBackCount; i++)
        {
            // The nested Unpack reads the stored unit GUID into this instance, replacing
            // GameEntityGUID.Zero.
            UnitActionAttackInstruction unitActionAttackInstruction = new UnitActionAttackInstruction(GameEntityGUID.Zero);
            unitActionAttackInstruction.Unpack(reader);
            strikeBacks.Add(unitActionAttackInstruction);
        }
        // A stored count of 0 gives an empty array, not null.
        this.StrikeBacks = strikeBacks.ToArray();
    }
}
