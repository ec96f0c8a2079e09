/*
 * Reports one battle action's state change for a unit and serializes it. Pack writes the name,
 * state, beginning flag, round counters and unit GUID, and Unpack reads them back in the same
 * order.
 */
using System;
using System.IO;
using Cyrotor;

public class BattleActionUpdateInstruction : IReportInstruction, IUnitReportInstruction
{
    public BattleActionUpdateInstruction(GameEntityGUID unitGUID)
    {
        this.UnitGUID = unitGUID;
    }

    public bool IsBeginning { get; set; }
    public StaticString BattleActionName { get; set; }
    public BattleAction.State BattleActionState { get; set; }
    public int StateRemainingRound { get; set; }
    public int StateRoundDuration { get; set; }
    public GameEntityGUID UnitGUID { get; private set; }

    public void Pack(BinaryWriter writer)
    {
        writer.Write(this.BattleActionName.ToString());
        // The state enum is sent as an Int32 and cast back on reading, so enum numbering must
        // match on both ends.
        writer.Write((Int32)this.BattleActionState);
        writer.Write(this.IsBeginning);
        writer.Write(this.StateRemainingRound);
        writer.Write(this.StateRoundDuration);
        writer.Write((UInt64)this.UnitGUID);
    }

    public override string ToString()
    {
        return string.Format("{0}: {1} {3} state=({2}, remaining round={4} duration={5})",
            base.GetType(), this.BattleActionName, this.BattleActionState, this.IsBeginning ? "is beginning" : "update",
            this.StateRemainingRound, this.StateRoundDuration);
    }

    public void Unpack(BinaryReader reader)
    {
        this.BattleActionName = reader.ReadString();
        this.BattleActionState = (BattleAction.State)reader.ReadInt32();
        this.IsBeginning = reader.ReadBoolean();
        this.StateRemainingRound = reader.ReadInt32();
        this.StateRoundDuration = reader.ReadInt32();
        // UnitGUID has a private setter, but it is restored here from the stream.
        this.UnitGUID = reader.ReadUInt64();
    }
}
