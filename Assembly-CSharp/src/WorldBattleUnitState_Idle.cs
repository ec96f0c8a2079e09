/*
 * Idle state for a battle unit. On Begin it re-enables new battle event checks, which every other
 * state shown here turns off, allows pawn interruption, and queues the Idle flag with no delay on
 * every living pawn.
 */
using UnityEngine;

public class WorldBattleUnitState_Idle : WorldBattleUnitState
{
    #region Constructors and Finalizers
    public WorldBattleUnitState_Idle(WorldBattleUnit battleUnit)
        : base(battleUnit)
    {
    }
    #endregion

    #region Methods
    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);

        this.BattleUnit.CheckNewBattleEvents = true;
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
    #endregion
}
