/*
 * Event data holding one WorldBattleUnit, which is set when the object is constructed.
 */
using System;

public class WorldBattleDirectorUnitTurnEventArgs : EventArgs
{
    public WorldBattleDirectorUnitTurnEventArgs(WorldBattleUnit unit)
    {
        this.BattleUnit = unit;
    }

    public WorldBattleUnit BattleUnit { get; protected set; }
}
