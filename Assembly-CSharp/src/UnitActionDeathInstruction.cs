using System;
using System.IO;

public class UnitActionDeathInstruction : UnitActionInstruction
{
    public UnitActionDeathInstruction(GameEntityGUID unitGUID)
        : base(UnitActionInstruction.UnitActionType.Death, unitGUID)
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
        string text = string.Format("                {0}", this.Type);
        text += base.ToString();
        return text;
    }
}
