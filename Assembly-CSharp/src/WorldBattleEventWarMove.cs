/*
 * Moves one pawn from its current local position to a waypoint by handing a two-point path to the
 * pawn's tracking, timed to end Duration seconds later. The event needs a single Execute, then
 * stays unfinished while the pawn is still tracking.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

/// <summary>
/// Class used to simulate a move in war form.
/// </summary>
public class WorldBattleEventWarMove : WorldBattleEvent<WorldBattlePawn>
{
    #region Constructors and Finalizers
    public WorldBattleEventWarMove(WorldBattlePawn context, Vector3 destinationWaypoint, WorldOrientation finalOrientation, float duration = 0.75f)
        : base(context)
    {
        this.DestinationWaypoint = destinationWaypoint;
        this.Duration = duration;
        this.FinalOrientation = finalOrientation;
    }
    #endregion

    #region Properties
    public override bool IsFinished
    {
        get
        {
            return this.NeedExecution == false && this.Context.IsTracking == false;
        }
    }

    public Vector3 DestinationWaypoint { get; set; }

    public float Duration { get; set; }

    public WorldOrientation FinalOrientation { get; set; }
    #endregion

    #region Methods
    public override void Execute()
    {
        this.NeedExecution = false;

        // Tracking is skipped when the pawn already stands there with the wanted orientation, so
        // IsFinished becomes true at once.
        if (this.Context.transform.localPosition == this.DestinationWaypoint && this.Context.FinalWorldOrientation == this.FinalOrientation)
        {
            return;
        }

        Vector3[] waypoints = new Vector3[2] { this.Context.transform.localPosition, this.DestinationWaypoint };
        // Example: with Game.Time at 10 and the default duration of 0.75, the track must end at
        // 10.75.
        double endTime = Game.Time + this.Duration;
        float speedEffect = 0.0f;

        this.Context.Track(waypoints, endTime, speedEffect, this.FinalOrientation);
    }
    #endregion
}
