/*
 * Puts a unit into its wait state for Duration, 1 by default, and counts as finished once that
 * state change is posted, not when the wait ends.
 */
using UnityEngine;


using Cyrotor.Unity.Framework;

public class WorldBattleEventWait : WorldBattleEvent<WorldBattleUnit>
{
    public WorldBattleEventWait(WorldBattleUnit context) : base(context)
    {
        Duration = 1f;
    }

    public float Duration { get; set; }

    public override bool IsFinished
    {
        get
        {
            if (NeedExecution)
                return false;

            return true;
        }
    }

    public override void Execute()
    {
        NeedExecution = false;
        Context.PostStateChange(typeof(WorldBattleUnitState_Wait), this.Duration);
    }
}
