/*
 * Finishes only when the unit dies: the constructor subscribes to the unit's UnitDie event, and
 * the handler sets the finished flag and unsubscribes. Execute just clears NeedExecution, so
 * IsFinished depends on the death alone.
 */
using UnityEngine;


using Cyrotor.Unity.Framework;

public class WorldBattleUnitActionsFinishedEventArgs : System.EventArgs
{
    public WorldBattleUnitActionsFinishedEventArgs(WorldBattleUnit unit)
    {
        BattleUnit = unit;
    }

    public WorldBattleUnit BattleUnit { get; protected set; }
}

public class WorldBattleEventWaitForDeath : WorldBattleEvent<WorldBattleUnit>
{
    private bool finished;

    public WorldBattleEventWaitForDeath(WorldBattleUnit context) : base(context)
    {
        this.finished = false;

        Context.UnitDie += WorldBattleUnit_UnitDie;
    }

    public override bool IsFinished
    {
        get { return this.finished; }
    }

    public override void Execute()
    {
        NeedExecution = false;
    }

    private void WorldBattleUnit_UnitDie(object sender, WorldBattleUnitDieEventArgs args)
    {
        this.finished = true;
        args.DeadUnit.UnitDie -= WorldBattleUnit_UnitDie;
    }
}
