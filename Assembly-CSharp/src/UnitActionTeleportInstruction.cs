using System;

/// <summary>
/// A unit's jump along a path (its first and last positions), with the actions around it; it is packed
/// and read as a move.
/// </summary>
public class UnitActionTeleportInstruction : UnitActionMoveInstruction
{
    public UnitActionTeleportInstruction(GameEntityGUID unitGUID)
        : base(unitGUID)
    {
    }
}
