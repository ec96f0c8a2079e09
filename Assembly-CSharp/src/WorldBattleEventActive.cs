/*
 * Shows or hides a unit's game object as one battle step, and is finished as soon as it has
 * executed once.
 */
using UnityEngine;


using Cyrotor.Unity.Framework;

public class WorldBattleEventActive : WorldBattleEvent<WorldBattleUnit>
{
    public WorldBattleEventActive(WorldBattleUnit context, bool active) : base(context)
    {
        Active = active;
    }

    public bool Active { get; set; }

    public override bool IsFinished
    {
        get
        {
            if (NeedExecution)
                return false;

            return true;
        }
    }

    public override void Execute()
    {
        Context.gameObject.SetActive(this.Active);
        // Clearing the flag is what lets IsFinished report true.
        NeedExecution = false;
    }
}
