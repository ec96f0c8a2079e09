/*
 * Marks the start of a unit state: for the main action it first calls ActivateUnit with false on
 * the director, then passes the state ID to the director's OnUnitStateStart.
 */
using UnityEngine;


using Cyrotor;
using Cyrotor.Unity.Framework;

public class WorldBattleEventBeginUnitState : WorldBattleEvent<WorldBattleUnit>
{
    public WorldBattleEventBeginUnitState(WorldBattleUnit context, int stateID, bool isMainAction, WorldBattleDirector battleDirector) : base(context)
    {
        StateID = stateID;
        BattleDirector = battleDirector;
        IsMainAction = isMainAction;
    }

    public WorldBattleDirector BattleDirector { get; private set; }

    public override bool IsFinished
    {
        get
        {
            if (NeedExecution)
                return false;

            return true;
        }
    }

    public int StateID { get; private set; }

    public bool IsMainAction { get; private set; }

    public override void Execute()
    {
        if (IsMainAction)
            BattleDirector.ActivateUnit(Context, false);

        BattleDirector.OnUnitStateStart(this.StateID);

        // Cleared last, so IsFinished stays false until both director calls have returned.
        NeedExecution = false;
    }
}
