/*
 * Carries the data of WorldBattleUnit events. DataChanged pairs the signed change with the
 * resulting value, which BattleUnitItem uses for health and defense updates. StatusChanged marks
 * the start or end of a unit being targeted. Die names the dead unit.
 */
#region

using System;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using UnityEngine;

#endregion

public class WorldBattleUnitDataChangedEventArgs : EventArgs
{
    public WorldBattleUnitDataChangedEventArgs(WorldBattleUnit unit, float diff, float newValue)
    {
        this.BattleUnit = unit;
        // Its sign selects the gain or loss style of HealthChangeAnimation.
        this.DiffValue = diff;
        this.NewValue = newValue;
    }

    public WorldBattleUnit BattleUnit { get; private set; }

    public float DiffValue { get; private set; }

    public float NewValue { get; private set; }
}

public class WorldBattleUnitStatusChangedEventArgs : EventArgs
{
    public WorldBattleUnitStatusChangedEventArgs(WorldBattleUnit unit, StatusType status)
    {
        this.BattleUnit = unit;
        this.Status = status;
    }

    /// <summary>
    /// Receivers treat every value other than IsTargetedStart as the end of targeting.
    /// </summary>
    public enum StatusType
    {
        IsTargetedStart,

        IsTargetedEnd
    }

    public WorldBattleUnit BattleUnit { get; private set; }

    public StatusType Status { get; private set; }
}

public class WorldBattleUnitDieEventArgs : EventArgs
{
    public WorldBattleUnitDieEventArgs(WorldBattleUnit deadUnit)
    {
        DeadUnit = deadUnit;
    }

    public WorldBattleUnit DeadUnit { get; protected set; }
}
