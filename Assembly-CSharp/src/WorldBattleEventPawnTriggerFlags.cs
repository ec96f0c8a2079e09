/*
 * Queued on a battle pawn, this event writes the pawn's animator constraint trigger flags once.
 * The write happens either on the first Execute or after a countdown measured in frame time, and
 * the event reports finished as soon as the flags are written.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

/// <summary>
/// Class used to change the value of the trigger flags of the <see cref="WorldPawnAnimatorConstraint"/> of a pawn.
/// </summary>
public class WorldBattleEventPawnTriggerFlags : WorldBattleEvent<WorldBattlePawn>
{
    #region Constructors And Finalizers

    public WorldBattleEventPawnTriggerFlags(WorldBattlePawn context, WorldPawnAnimatorConstraint.PawnTriggerFlags pawnTriggerFlags, float delay = 0)
        : base(context)
    {
        this.PawnTriggerFlags = pawnTriggerFlags;
        this.Delay = delay;
    }
    #endregion

    #region Properties
    /// <summary>
    /// Remaining wait in seconds. Execute lowers it on each call, so once execution has started it
    /// no longer holds the delay passed in.
    /// </summary>
    public float Delay
    {
        get;
        private set;
    }

    public override bool IsFinished
    {
        get
        {
            if (this.NeedExecution)
            {
                return false;
            }

            return true;
        }
    }

    public WorldPawnAnimatorConstraint.PawnTriggerFlags PawnTriggerFlags { get; set; }
    #endregion

    #region Methods
    public override void Execute()
    {
        // Example: a delay of 0.1 with 0.05 s frames writes the flags on the second call. A delay
        // of zero or less writes them on the first call.
        if (this.Delay > 0)
        {
            this.Delay -= Time.deltaTime;

            if (this.Delay <= 0)
            {
                this.Context.WorldPawnAnimatorConstraint.TriggerFlags = PawnTriggerFlags;
                this.NeedExecution = false;
            }
        }
        else
        {
            this.Context.WorldPawnAnimatorConstraint.TriggerFlags = PawnTriggerFlags;
            this.NeedExecution = false;
        }
    }
    #endregion
}
