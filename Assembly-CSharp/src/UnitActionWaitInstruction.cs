/*
 * Wait action for one unit. It adds no fields, so its stream layout is the base class's, and
 * ToString puts only the action type before the base listing.
 */
using System;
using System.IO;

public class UnitActionWaitInstruction : UnitActionInstruction
{
    public UnitActionWaitInstruction(GameEntityGUID unitGUID)
        : base(UnitActionInstruction.UnitActionType.Wait, unitGUID)
    {
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
    }

    public override string ToString()
    {
        string description = string.Format("                {0}", this.Type);
        description += base.ToString();
        return description;
    }
}
