/*
 * Base for every encounter state. It holds the encounter passed at construction, which subclasses
 * use to read contenders, post orders and change state. Dispose(true) clears that reference.
 */
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;

public class BattleEncounterState : FiniteState, IDisposable
{
    public BattleEncounterState(BattleEncounter battleEncounter)
    {
        this.BattleEncounter = battleEncounter;
    }

    protected BattleEncounter BattleEncounter { get; private set; }

    public void Dispose()
    {
        this.Dispose(true);
    }

    /// <summary>
    /// Subclasses override this to release their own references and call base last, as the battle
    /// state does.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.BattleEncounter = null;
        }
    }
}
