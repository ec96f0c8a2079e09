/*
 * Finishes only when the director raises UnitsReadyForNextRound after this event is built; the
 * handler sets the flag and unsubscribes, so a single round end finishes it.
 */
using UnityEngine;

using System;

using Cyrotor.Unity.Framework;

public class WorldBattleEventWaitForEndRound : WorldBattleEvent<WorldBattleUnit>
{
    private bool finished;

    public WorldBattleEventWaitForEndRound(WorldBattleUnit context, WorldBattleDirector battleDirector) : base(context)
    {
        BattleDirector = battleDirector;
        this.finished = false;

        // Subscribing in the constructor means a round end raised before Execute runs still
        // counts.
        BattleDirector.UnitsReadyForNextRound += WorldBattleDirection_UnitsReadyForNextRound;
    }

    public WorldBattleDirector BattleDirector { get; private set; }

    public override bool IsFinished
    {
        get { return this.finished; }
    }

    /// <summary>
    /// Execute never finishes the event by itself.
    /// </summary>
    public override void Execute()
    {
        NeedExecution = false;
    }

    private void WorldBattleDirection_UnitsReadyForNextRound(object sender, System.EventArgs args)
    {
        this.finished = true;
        BattleDirector.UnitsReadyForNextRound -= WorldBattleDirection_UnitsReadyForNextRound;
    }
}
