/*
 * Closes a unit state; when it was the unit's main action it adds one to the unit's count of main
 * states done this round, and it finishes after one Execute.
 */
using UnityEngine;


using Cyrotor;
using Cyrotor.Unity.Framework;

public class WorldBattleEventEndUnitState : WorldBattleEvent<WorldBattleUnit>
{
    public WorldBattleEventEndUnitState(WorldBattleUnit context, int stateID, bool isMainAction) : base(context)
    {
        StateID = stateID;
        IsMainAction = isMainAction;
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

    public int StateID { get; private set; }

    public bool IsMainAction { get; private set; }

    public override void Execute()
    {

        // Other states leave the count unchanged.
        if (IsMainAction)
        {
            Context.MainStatesDoneThisRoundCount += 1;
        }

        NeedExecution = false;
    }
}
