/*
 * Finishes when the director starts this unit's turn: it listens to UnitTurnStart from
 * construction and ignores turn starts for other units. Execute alone never finishes it.
 */
using UnityEngine;


using Cyrotor.Unity.Framework;

public class WorldBattleEventWaitForMyTurn : WorldBattleEvent<WorldBattleUnit>
{
    private bool finished;

    public WorldBattleEventWaitForMyTurn(WorldBattleUnit context, WorldBattleDirector battleDirector) : base(context)
    {
        BattleDirector = battleDirector;
        this.finished = false;

        BattleDirector.UnitTurnStart += WorldBattleDirection_UnitTurnStart;
    }

    public WorldBattleDirector BattleDirector { get; private set; }

    public override bool IsFinished
    {
        get { return this.finished; }
    }

    public override void Execute()
    {
        NeedExecution = false;
    }

    private void WorldBattleDirection_UnitTurnStart(object sender, WorldBattleDirectorUnitTurnEventArgs args)
    {
        // Only a match sets the flag and unsubscribes, so the handler keeps listening through
        // other units' turns.
        if (args.BattleUnit == Context)
        {
            this.finished = true;
            BattleDirector.UnitTurnStart -= WorldBattleDirection_UnitTurnStart;
        }
    }
}
