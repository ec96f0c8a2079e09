/*
 * Move action for one unit, adding the path of grid positions it walked and its orientation at the
 * end. Pack writes the orientation and path after the base layout, and Unpack reads them back in
 * the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class UnitActionMoveInstruction : UnitActionInstruction
{
    public UnitActionMoveInstruction(GameEntityGUID unitGUID)
        : base(UnitActionInstruction.UnitActionType.Move, unitGUID)
    {
    }

    public WorldOrientation FinalOrientation
    {
        get;
        set;
    }

    public WorldPosition[] Path
    {
        get;
        set;
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((byte)FinalOrientation);
        // A null path is written as length 0, so after a round trip Path is an empty array rather
        // than null.
        if (this.Path == null)
        {
            writer.Write(0);
            return;
        }
        writer.Write(this.Path.Length);
        for (int i = 0; i < this.Path.Length; i++)
        {
            WorldPosition worldPosition = this.Path[i];
            writer.Write(worldPosition.Row);
            writer.Write(worldPosition.Column);
        }
    }

    public override string ToString()
    {
        string pathText = string.Empty;
        // Positions are joined with "->", e.g. three steps print as A->B->C with no trailing
        // arrow.
        for (int i = 0; i < this.Path.Length; i++)
        {
            WorldPosition worldPosition = this.Path[i];
            pathText += worldPosition.ToString();
            pathText += ((i < this.Path.Length - 1) ? "->" : string.Empty);
        }
        string description = string.Format("                {0}: {1}: {2}", this.Type, pathText, FinalOrientation);
        description += base.ToString();
        return description;
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        FinalOrientation = (WorldOrientation)reader.ReadSByte();
        int pathLength = reader.ReadInt32();
        // A negative length throws before any position is read.
        if (pathLength < 0)
        {
            throw new Exception("Invalid path length " + pathLength);
        }
        List<WorldPosition> path = new List<WorldPosition>();
        for (int i = 0; i < pathLength; i++)
        {
            // Each step is two 16-bit integers, row first and then column.
            short row = reader.ReadInt16();
            short column = reader.ReadInt16();
            path.Add(new WorldPosition(row, column));
        }
        this.Path = path.ToArray();
    }
}
