/*
 * Sets animator flags on a pawn, optionally after a delay counted down by Time.deltaTime across
 * repeated Execute calls. The event stays unfinished until the delay runs out, and a dead pawn
 * gets no flags but the event still finishes.
 */
using UnityEngine;


using Cyrotor.Unity.Framework;

public class WorldBattleEventPawnFlags : WorldBattleEvent<WorldBattlePawn>
{
    public WorldBattleEventPawnFlags(WorldBattlePawn context, WorldPawnAnimatorConstraint.PawnFlags pawnFlags, float delay = 0) : base(context)
    {
        PawnFlags = pawnFlags;
        Delay = delay;
    }

    public override bool IsFinished
    {
        get
        {
            if (NeedExecution)
                return false;

            return true;
        }
    }

    public float Delay { get; private set; }

    public WorldPawnAnimatorConstraint.PawnFlags PawnFlags { get; set; }

    public override void Execute()
    {
        // For example, Delay 0.5 with frames of 0.2 drops to 0.3, then 0.1, then -0.1, so the
        // third call applies the flags.
        if (this.Delay > 0f)
        {
            this.Delay -= Time.deltaTime;
            if (this.Delay <= 0f)
            {
                if (Context.IsAlive)
                    Context.WorldPawnAnimatorConstraint.Flags = PawnFlags;

                NeedExecution = false;
            }
        }
        else
        {
            if (Context.IsAlive)
                Context.WorldPawnAnimatorConstraint.Flags = PawnFlags;

            NeedExecution = false;
        }
    }
}
