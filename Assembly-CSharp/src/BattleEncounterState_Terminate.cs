/*
 * Final state: posts OrderEndEncounter, and for a city assault with at least one contender it also
 * posts OrderCityEncounterEnd with the first contender's empire index and the city's GUID.
 */
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class BattleEncounterState_Terminate : BattleEncounterState
{
    public BattleEncounterState_Terminate(BattleEncounter battleEncounter) : base(battleEncounter)
    {
    }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);
        PlayerController playerController = this.BattleEncounter.PlayerController;
        // Without a player controller neither order is posted.
        if (playerController != null)
        {
            OrderEndEncounter order = new OrderEndEncounter(base.BattleEncounter.EncounterGUID);
            playerController.PostOrder(order);
            // The count check guards the index-0 access to the first contender, whose garrison's
            // empire is reported.
            if (this.BattleEncounter is BattleCityAssaultEncounter && this.BattleEncounter.BattleContenders.Count >= 1)
            {
                BattleCityAssaultEncounter cityEncounter = BattleEncounter as BattleCityAssaultEncounter;
                OrderCityEncounterEnd orderCityEnd = new OrderCityEncounterEnd(this.BattleEncounter.BattleContenders[0].Garrison.Empire.Index, cityEncounter.CityGuid);
                playerController.PostOrder(orderCityEnd);
            }
        }
    }
}
