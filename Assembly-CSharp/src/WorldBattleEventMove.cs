/*
 * Sends a unit along a path by posting a move state change with the path, final orientation and
 * total duration, and finishes right after the post.
 */
using UnityEngine;


using Cyrotor.Unity.Framework;

public class WorldBattleEventMove : WorldBattleEvent<WorldBattleUnit>
{
    public WorldBattleEventMove(WorldBattleUnit context, WorldPosition[] path) : base(context)
    {
        Path = path;
        FinalOrientation = WorldOrientation.Undefined;
        DurationPerPathStep = 1f;
        // Computed once from the path length, e.g. 4 steps at 1 per step give 4; changing
        // DurationPerPathStep later does not update it.
        Duration = path.Length * this.DurationPerPathStep;
    }

    public float DurationPerPathStep { get; set; }

    public float Duration { get; set; }

    public WorldOrientation FinalOrientation { get; set; }

    public override bool IsFinished
    {
        get
        {
            if (NeedExecution)
                return false;

            return true;
        }
    }

    public WorldPosition[] Path { get; set; }

    public override void Execute()
    {
        NeedExecution = false;

        // An empty path posts no state change.
        if (this.Path == null || this.Path.Length == 0)
            return;

        Context.PostStateChange(typeof(WorldBattleUnitState_Move), this.Path, this.FinalOrientation, this.Duration);
    }
}
