/*
 * Encounter variant for attacking a city. It forces the defender position and treats the besieged
 * city's GUID as a garrison in the encounter.
 */
using Cyrotor.Unity.Game;
using UnityEngine;

public class BattleCityAssaultEncounter : BattleEncounter
{
    public BattleCityAssaultEncounter(GameEntityGUID encounterGuid)
        : base(encounterGuid)
    {
        // Set before any state runs, so every city assault uses the forced defender placement.
        forceDefenderPosition = true;
    }

    public GameEntityGUID CityGuid { get; set; }

    public override bool IsGarrisonInEncounter(GameEntityGUID guid)
    {
        if (base.IsGarrisonInEncounter(guid))
            return true;

        // The cast gives null for other order types, and then only the base check applies.
        OrderCreateCityAssaultEncounter cityAssaultOrder = this.OrderCreateEncounter as OrderCreateCityAssaultEncounter;
        if (cityAssaultOrder != null && cityAssaultOrder.CityGUID == guid)
        {
            return true;
        }

        return false;
    }
}
