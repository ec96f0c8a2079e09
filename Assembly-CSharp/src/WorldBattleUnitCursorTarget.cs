/*
 * Lets the cursor system pick the tooltip for a battle unit from its contender state and pass the
 * Unit to that tooltip. The WorldBattleUnit on the same object is looked up only after the base
 * Start coroutine finishes. Until then the tooltip falls back to the deployment class with a null
 * context.
 */
#region

using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;

#endregion

public class WorldBattleUnitCursorTarget : CursorTarget
{
    public static readonly StaticString UnitBattlefield = new StaticString("UnitBattlefield");

    public static readonly StaticString UnitBattlefieldDeployment = new StaticString("UnitBattlefieldDeployment");

    #region ICursorTarget Implementation

    public override StaticString TooltipClass
    {
        get
        {
            if (this.WorldBattleUnit != null)
            {
                // States for a round in progress or a finished battle use UnitBattlefield.
                // Deployment, ready-for-battle, Invalid and any unlisted state fall through to
                // UnitBattlefieldDeployment.
                switch (this.WorldBattleUnit.ContenderState)
                {
                    case ContenderState.Defeated:
                    case ContenderState.Survived:
                    case ContenderState.RoundInProgress:
                        return UnitBattlefield;
                    case ContenderState.Deployment:
                    case ContenderState.ReadyForBattle:
                        return UnitBattlefieldDeployment;
                    case ContenderState.Invalid:
                        return UnitBattlefieldDeployment;
                }
            }

            return UnitBattlefieldDeployment;
        }
    }

    public override object TooltipContext
    {
        get
        {
            if (this.WorldBattleUnit != null)
            {
                return this.WorldBattleUnit.Unit;
            }

            return null;
        }
    }

    public WorldBattleUnit WorldBattleUnit { get; private set; }

    protected override IEnumerator Start()
    {
        // The component lookup waits for the base start-up to complete.
        yield return base.Start();

        WorldBattleUnit = GetComponent<WorldBattleUnit>();
    }

    #endregion
}
