/*
 * Plays the initiative status effect on a battle unit when it receives a start or stop event, and
 * shifts it when the unit's position changes. It reuses the fading and positioning of
 * Alteration_UnitStatusFx and only supplies the prefab path and the event handling.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using UnityEngine;

public class Alteration_UnitStatusFx_Initiative : Alteration_UnitStatusFx
{
    /// <summary>
    /// Resources path of the prefab; it is copied into statusFxPrefabName before the base class
    /// loads it.
    /// </summary>
    public static string InitiativeFxName = "Prefabs/Effects/BattleInteraction/FX_UnitAttack_Initiative_01";

    readonly StaticString name = new StaticString("Alteration_UnitStatusFx_Initiative");

    public override StaticString Name
    {
        get
        {
            return name;
        }
    }

    /// <summary>
    /// A missing or non-bool first parameter counts as false, so it stops the effect with a fade.
    /// Every event is passed on.
    /// </summary>
    public override Response HandleEvent(StaticString eventName, params object[] parameters)
    {
        if (eventName == Alteration.Events.UnitStatusFxInitiative)
        {
            bool isStarting = false;
            if (parameters.Length >= 1 && parameters[0] is bool)
            {
                isStarting = (bool)parameters[0];
            }
            if (isStarting)
            {
                PlayFx();
            }
            else
            {
                StopFx(false);
            }
        }
        else if (eventName == Alteration.Events.UnitPositionChanged)
        {
            // Without a Vector3 parameter the offset is zero and the effect stays where it is.
            Vector3 difference = Vector3.zero;
            if (parameters.Length >= 1 && parameters[0] is Vector3)
            {
                difference = (Vector3)parameters[0];
            }
            TranslateFx(difference);
        }
        return Response.Pass;
    }

    /// <summary>
    /// The prefab name must be set before the base call, because the base loads the prefab from it.
    /// </summary>
    public override void OnAlterationAdded()
    {
        statusFxPrefabName = InitiativeFxName;
        base.OnAlterationAdded();
    }
}
