/*
 * Moves a whole battle unit along a path. Begin starts pawn tracking with the path and a deadline,
 * issues the move to the last position, and signals the move start to alterations. Run waits until
 * no pawn is tracking and then requests the idle state; End signals the stop and reports the move
 * end to the unit.
 */
using UnityEngine;

public class WorldBattleUnitState_Move : WorldBattleUnitState
{
    #region Constructors And Finalizers
    public WorldBattleUnitState_Move(WorldBattleUnit battleUnit)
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

    public WorldPosition[] Path
    {
        get;
        private set;
    }

    public float Duration
    {
        get;
        private set;
    }
    #endregion

    #region Methods
    /// <summary>
    /// Expects a WorldPosition array, an orientation boxed as int, and a boxed float duration. The
    /// path must hold at least one position, since its last element is read.
    /// </summary>
    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);

        this.Path = (WorldPosition[])parameters[0];
        this.FinalOrientation = (WorldOrientation)(int)parameters[1];
        this.Duration = (float)parameters[2];

        this.BattleUnit.CheckNewBattleEvents = false;
        this.BattleUnit.PawnsCanBeInterrupted = true;

        // Tell the unit to start tracking.
        this.BattleUnit.StartPawnTracking(this.Path, Game.Time + this.Duration, false, this.FinalOrientation, PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreCities | PathfindingFlags.IgnoreClosedBorders | PathfindingFlags.IgnoreEncounterAreas | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnoreZoneOfControl | PathfindingFlags.IgnorePOI, false);

        // Tell the unit to move.
        this.BattleUnit.MoveTo(this.Path[this.Path.Length - 1], this.FinalOrientation);

        // Alteration notifications are sent only when the unit has a controller; End applies the
        // same check.
        if (this.BattleUnit.AlterationController != null)
        {
            BattleUnit.AlterationController.NotifyEvent(Alteration.Events.AlterationUnitMove, Alteration_UnitMove.Action.Start);
        }
    }

    public override void End(bool abort)
    {
        base.End(abort);

        if (this.BattleUnit.AlterationController != null)
        {
            BattleUnit.AlterationController.NotifyEvent(Alteration.Events.AlterationUnitMove, Alteration_UnitMove.Action.Stop);
        }

        this.BattleUnit.OnMoveEnd();
    }

    public override void Run()
    {
        base.Run();

        // Wait for every pawn to reach their destination.
        bool move = true;
        // Any pawn still tracking, living or not, keeps the state running. Unlike Attack, Defense
        // and Wait, this state has no time cap.
        for (int i = 0; i < this.BattleUnit.WorldPawns.Length; i++)
        {
            if (this.BattleUnit.WorldPawns[i].IsTracking)
            {
                move = false;
            }
        }

        if (move)
        {
            this.BattleUnit.PostStateChange(typeof(WorldBattleUnitState_Idle));
        }
    }
    #endregion
}
