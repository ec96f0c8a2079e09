/*
 * Finishes when the director reports the start of the state whose ID it was given, listening to
 * UnitStateStart from construction onward. Execute only clears NeedExecution, so finishing depends
 * on that report alone.
 */
using UnityEngine;


using Cyrotor.Unity.Framework;

public class WorldBattleEventWaitForUnitState : WorldBattleEvent<WorldBattleUnit>
{
    private bool finished;

    public WorldBattleEventWaitForUnitState(WorldBattleUnit context, int wantedStateID, WorldBattleDirector battleDirector) : base(context)
    {
        WantedStateID = wantedStateID;
        BattleDirector = battleDirector;
        this.finished = false;

        BattleDirector.UnitStateStart += WorldBattleDirection_UnitStateStart;
    }

    public WorldBattleDirector BattleDirector { get; private set; }

    public override bool IsFinished
    {
        get { return this.finished; }
    }

    public int WantedStateID { get; private set; }

    public override void Execute()
    {
        NeedExecution = false;
    }

    private void WorldBattleDirection_UnitStateStart(WorldBattleDirector sender, int stateID)
    {
        if (stateID == this.WantedStateID)
        {
            this.finished = true;
            // Unsubscribes through the sender and only on a matching ID, so starts of states with
            // other IDs leave it waiting and subscribed.
            sender.UnitStateStart -= WorldBattleDirection_UnitStateStart;
        }
    }
}
