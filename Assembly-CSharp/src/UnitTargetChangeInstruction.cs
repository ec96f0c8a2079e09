/*
 * Records a unit's new target, which is either another unit or a grid position. Pack always writes
 * both, the GUID before the position, so one layout covers either kind of target. ToString prints
 * the unit when its GUID is valid and the position otherwise.
 */
using System;
using System.IO;

public class UnitTargetChangeInstruction : IReportInstruction, IUnitReportInstruction
{
    public GameEntityGUID UnitGUID { get; private set; }

    public GameEntityGUID TargetUnitGUID { get; private set; }

    public WorldPosition TargetPosition { get; set; }

    /// <summary>
    /// Position target: the unit target is set to GameEntityGUID.Zero so that ToString falls back
    /// to the position.
    /// </summary>
    public UnitTargetChangeInstruction(GameEntityGUID unitGUID, WorldPosition targetPosition)
    {
        this.UnitGUID = unitGUID;
        this.TargetPosition = targetPosition;
        this.TargetUnitGUID = GameEntityGUID.Zero;
    }

    /// <summary>
    /// Unit target: TargetPosition is not assigned here.
    /// </summary>
    public UnitTargetChangeInstruction(GameEntityGUID unitGUID, GameEntityGUID targetGUID)
    {
        this.UnitGUID = unitGUID;
        this.TargetUnitGUID = targetGUID;
    }

    public void Pack(BinaryWriter writer)
    {
        if (writer == null)
        {
            throw new ArgumentNullException("writer");
        }
        writer.Write((ulong)UnitGUID);
        writer.Write((ulong)TargetUnitGUID);
        writer.Write(TargetPosition.Row);
        writer.Write(TargetPosition.Column);
    }

    public override string ToString()
    {
        // object.ToString gives the runtime type's full name, which comes before the target.
        string description = base.ToString();
        if (this.TargetUnitGUID.IsValid)
        {
            description = description + " " + this.TargetUnitGUID;
        }
        else
        {
            description = description + " " + this.TargetPosition;
        }
        return description;
    }

    public void Unpack(BinaryReader reader)
    {
        if (reader == null)
        {
            throw new ArgumentNullException("reader");
        }
        UnitGUID = (GameEntityGUID)reader.ReadUInt64();
        // Row and column are read as 16-bit integers after both GUIDs.
        TargetUnitGUID = (GameEntityGUID)reader.ReadUInt64();
        short row = reader.ReadInt16();
        short column = reader.ReadInt16();
        TargetPosition = new WorldPosition(row, column);
    }
}
