using System;
using Cyrotor.Unity.Framework;
using Cyrotor;

/// <summary>
/// Establishes the interface used by a state from the class <see cref="FiniteState"/>.
/// </summary>
public class WorldBattleUnitState : FiniteState, IDisposable
{
    #region Constructors And Finalizers
    public WorldBattleUnitState(WorldBattleUnit battleUnit)
    {
        this.BattleUnit = battleUnit;
    }
    #endregion

    #region Stages
    /// <summary>
    /// The stage in which a battle unit enters the battlefield.
    /// </summary>
    public enum Stage
    {
        Ground,
        Returning,
        Flying
    }

    public const Stage StageReturning = Stage.Returning;

    public const Stage StageFlying = Stage.Flying;
    #endregion

    #region Properties
    protected WorldBattleUnit BattleUnit { get; private set; }
    #endregion

    #region Methods
    public void Dispose()
    {
        this.Dispose(true);
    }

    /// <summary>
    /// Disposing drops the unit reference; BattleUnit is null afterwards.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.BattleUnit = null;
        }
    }
    #endregion
}
