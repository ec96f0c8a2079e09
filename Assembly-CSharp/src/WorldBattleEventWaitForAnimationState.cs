/*
 * Holds a pawn's event queue until the pawn's animator, on layer 0, reaches a named state or half
 * a second has passed, whichever comes first. It can then clear chosen pawn flags. Execute only
 * updates NeedExecution, while IsFinished reports completion and, when flags were given, clears
 * them on the constraint.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public class WorldBattleEventWaitForAnimationState : WorldBattleEvent<WorldBattlePawn>
{
    /// <summary>
    /// Absolute deadline on the Time.time clock, fixed at construction. The half second therefore
    /// also counts any time the event spends waiting in the queue before its first Execute.
    /// </summary>
    protected float timeOut;
    
    #region Constructors And Finalizers
    public WorldBattleEventWaitForAnimationState(WorldBattlePawn context, string stateName)
        : base(context)
    {
        this.StateName = stateName;
        this.NeedToRemoveFlags = false;
        this.timeOut = Time.time + 0.5f; // Timeout after 0.5 secondes.
    }

    public WorldBattleEventWaitForAnimationState(WorldBattlePawn context, string stateName, WorldPawnAnimatorConstraint.PawnFlags flagsToRemoveWhenFinished)
        : base(context)
    {
        this.StateName = stateName;
        this.NeedToRemoveFlags = true;
        this.FlagsToRemoveWhenFinished = flagsToRemoveWhenFinished;
        this.timeOut = Time.time + 0.5f; // Timeout after 0.5 secondes.
    }
    #endregion

    #region Properties
    public struct StateNames
    {
        public static string Invoke = "BattleAction_StateMachine.Battle_Action";
    }

    public override bool IsFinished
    {
        get
        {
            if (this.NeedExecution)
            {
                return false;
            }

            if (this.NeedToRemoveFlags)
            {
                WorldPawnAnimatorConstraint worldPawnAnimatorConstraint = this.Context.WorldPawnAnimatorConstraint;
                // This runs on every read of IsFinished once execution has ended. Clearing bits
                // that are already cleared changes nothing.
                worldPawnAnimatorConstraint.Flags &= ~this.FlagsToRemoveWhenFinished;
            }

            return true;
        }
    }
    protected string StateName { get; set; }

    protected bool NeedToRemoveFlags { get; set; }

    protected WorldPawnAnimatorConstraint.PawnFlags FlagsToRemoveWhenFinished { get; set; }
    #endregion

    #region Methods
    public override void Execute()
    {
        this.NeedExecution = !this.Context.Animator.GetCurrentAnimatorStateInfo(0).IsName(this.StateName) && Time.time < timeOut;
    }
    #endregion
}
