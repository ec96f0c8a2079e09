/*
 * Transitional state that posts an order switching every contender to Deployment, then moves
 * straight to waiting for the contenders.
 */
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class BattleEncounterState_Deployment : BattleEncounterState
{
    public BattleEncounterState_Deployment(BattleEncounter battleEncounter) : base(battleEncounter)
    {
    }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);

        for (int index = 0; index < BattleEncounter.BattleContenders.Count; index++)
        {
            BattleContender battleContender = this.BattleEncounter.BattleContenders[index];
            PlayerController playerController = BattleEncounter.PlayerController;
            // Without a player controller no orders are sent, but the state still advances.
            if (playerController != null)
            {
                OrderChangeContenderState order = new OrderChangeContenderState(BattleEncounter.EncounterGUID, battleContender.GUID, ContenderState.Deployment);
                playerController.PostOrder(order);
            }
        }

        // Posted after the loop, so every contender's order is queued before the state change.
        BattleEncounter.PostStateChange(typeof(BattleEncounterState_Deployment_WaitingForContenders));
    }
}
