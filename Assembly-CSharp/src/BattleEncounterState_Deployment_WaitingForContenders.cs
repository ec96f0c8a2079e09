/*
 * Waits for contenders to finish deploying, with an optional limit. Begin computes the deployment
 * end time, broadcasts it, and marks abstaining contenders ready. Run checks each contender that
 * is not ready: in instant or simulated encounters, or after the timer expires, the contender
 * counts as ready; otherwise Run returns and waits. Instant encounters then go straight to
 * Terminate, and all others force every contender ready and move to Countdown.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class BattleEncounterState_Deployment_WaitingForContenders : BattleEncounterState
{
    /// <summary>
    /// -1 means the phase is untimed; both fields keep that value unless the timed setting is on.
    /// </summary>
    private double deployementDuration = -1.0;
    private double deployementEndTime = -1.0;

    public BattleEncounterState_Deployment_WaitingForContenders(BattleEncounter battleEncounter) : base(battleEncounter)
    {
    }

    private double StartTime { get; set; }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);

        // With the timed setting on and Game.Time at 100, the end time below becomes 125.
        this.deployementDuration = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>("Settings/Game/TimedEncounter", false) ? 25.0 : -1.0;

        this.StartTime = Game.Time;
        this.deployementEndTime = this.deployementDuration > 0.0 ? Game.Time + this.deployementDuration : -1.0;

        OrderSetEncounterDeployementEndTime ordeSetEncounterDeployementEndTime = new OrderSetEncounterDeployementEndTime(this.BattleEncounter.EncounterGUID, this.deployementEndTime, this.deployementDuration);
        this.BattleEncounter.PlayerController.PostOrder(ordeSetEncounterDeployementEndTime);

        for (int index = 0; index < this.BattleEncounter.BattleContenders.Count; index++)
        {
            // Abstaining contenders do not deploy, so they start out ready and never hold up the
            // loop in Run.
            if (this.BattleEncounter.BattleContenders[index].ContenderEncounterOptionChoice == ContenderEncounterOptionChoice.Abstaining)
            {
                this.BattleEncounter.BattleContenders[index].ContenderState = ContenderState.ReadyForBattle;
            }
        }
    }

    public override void Run()
    {
        base.Run();

        // Stays false when every contender is already ReadyForBattle, in which case their states
        // are left as they are.
        bool ready = false;
        for (int index = 0; index < BattleEncounter.BattleContenders.Count; index++)
        {
            BattleContender contender = BattleEncounter.BattleContenders[index];
            switch (contender.ContenderState)
            {
                case ContenderState.ReadyForBattle:
                    continue;
            }

            if (BattleEncounter.OrderCreateEncounter.Instant || BattleEncounter.OrderCreateEncounter.Simulated)
            {
                ready = true;
            }
            else if (this.deployementEndTime > 0.0 && this.deployementEndTime <= Game.Time)
            {
                ready = true;
            }
            else
            {
                return;
            }
        }

        if (BattleEncounter.OrderCreateEncounter.Instant)
        {
            // if instant, bypass battle
            BattleEncounter.PostStateChange(typeof(BattleEncounterState_Terminate));
        }
        else
        {
            if (ready)
            {
                // Forces stragglers ready after an instant, simulated or timed-out wait, so
                // Countdown does not stall on contenders that never confirmed.
                for (int contenderIndex = 0; contenderIndex < this.BattleEncounter.BattleContenders.Count; contenderIndex++)
                {
                    this.BattleEncounter.BattleContenders[contenderIndex].ContenderState = ContenderState.ReadyForBattle;
                }
            }

            BattleEncounter.PostStateChange(typeof(BattleEncounterState_Countdown));
        }
    }
}
