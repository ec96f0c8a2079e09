/*
 * Plays the damage-targeted status effect on a battle unit when it receives a start or stop event,
 * and shifts it when the unit moves. It relies on Alteration_UnitStatusFx for fading and
 * positioning and adds only the prefab path and the event handling.
 */
using Cyrotor;
using UnityEngine;

public class Alteration_UnitStatusFx_Targeted : Alteration_UnitStatusFx
{
    /// <summary>
    /// Resources path copied into statusFxPrefabName before the base class loads it.
    /// </summary>
    public static string TargetedFxName = "Prefabs/Effects/BattleInteraction/FX_UnitAttack_Damage_01";

    readonly StaticString name = new StaticString("Alteration_UnitStatusFx_Targeted");

    public override StaticString Name
    {
        get
        {
            return name;
        }
    }

    /// <summary>
    /// A missing or non-bool first parameter means stop with a fade. Every event returns Pass so
    /// other handlers still see it.
    /// </summary>
    public override Response HandleEvent(StaticString eventName, params object[] parameters)
    {
        if (eventName == Alteration.Events.UnitStatusFxTargeted)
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
            // Defaults to a zero offset when the parameter is missing or not a Vector3.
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
    /// Must come before the base call, which loads the prefab named here.
    /// </summary>
    public override void OnAlterationAdded()
    {
        statusFxPrefabName = TargetedFxName;
        base.OnAlterationAdded();
    }
}
