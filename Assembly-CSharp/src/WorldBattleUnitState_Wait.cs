/*
 * Holds a battle unit still for a given time. Begin queues the Idle flag on living pawns and
 * blocks new battle events while leaving pawns interruptible. Run requests the idle state once
 * Duration seconds of game time have passed, and End sends the alteration move-stop event.
 */
using UnityEngine;

public class WorldBattleUnitState_Wait : WorldBattleUnitState
{
    #region Fields
    /// <summary>
    /// Time at which the cycle started evolving.
    /// </summary>
    private double startTime;
    #endregion

    #region Constructors and Finalizers
    public WorldBattleUnitState_Wait(WorldBattleUnit battleUnit)
        : base(battleUnit)
    {
    }
    #endregion

    #region Properties
    public WorldOrientation FinalOrientation
    {
        get;
        set;
    }

    public float Duration
    {
        get;
        private set;
    }
    #endregion

    #region Methods
    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);

        // parameters[0] must be a boxed float; a boxed double or int makes this unboxing cast
        // throw.
        this.Duration = (float)parameters[0];
        this.startTime = Game.Time;

        this.BattleUnit.CheckNewBattleEvents = false;
        this.BattleUnit.PawnsCanBeInterrupted = true;

        for (int i = 0; i < this.BattleUnit.WorldPawns.Length; i++)
        {
            WorldBattlePawn worldBattlePawn = this.BattleUnit.WorldPawns[i];
            if (worldBattlePawn.IsAlive)
            {
                WorldBattleEventPawnFlags pawnEvent = new WorldBattleEventPawnFlags(worldBattlePawn, WorldPawnAnimatorConstraint.PawnFlags.Idle, 0f);
                worldBattlePawn.Enqueue(pawnEvent);
            }
        }
    }

    public override void End(bool abort)
    {
        base.End(abort);

        if (this.BattleUnit.AlterationController != null)
        {
            BattleUnit.AlterationController.NotifyEvent(Alteration.Events.AlterationUnitMove, Alteration_UnitMove.Action.Stop);
        }
    }

    public override void Run()
    {
        base.Run();

        // Run the cycle.
        double currentTime = Game.Time;
        double elapsedTime = currentTime - this.startTime;

        // Example: started at 20 with Duration 1.5, the idle state is requested on the first Run
        // at or after 21.5. A Duration of 0 or less requests it on the first Run.
        if (elapsedTime >= this.Duration)
        {
            this.BattleUnit.PostStateChange(typeof(WorldBattleUnitState_Idle));
        }
    }
    #endregion
}
