/*
 * Shows the battle report. Begin posts OrderReportEncounter and sets an end time 5 seconds ahead
 * (0 for simulated encounters), and Run moves to Terminate once that time has passed.
 */
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class BattleEncounterState_Report : BattleEncounterState
{
    public BattleEncounterState_Report(BattleEncounter battleEncounter) : base(battleEncounter)
    {
    }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);
        this.reportEndTime = Game.Time;
        double delay = 5.0;
        if (this.BattleEncounter.OrderCreateEncounter.Simulated)
        {
            delay = 0.0;
        }
        this.reportEndTime += delay;
        PlayerController playerController = this.BattleEncounter.PlayerController;
        // Without a player controller no report order is sent, but the timer still runs and the
        // state still ends.
        if (playerController != null)
        {
            OrderReportEncounter order = new OrderReportEncounter(this.BattleEncounter.EncounterGUID);
            playerController.PostOrder(order);
        }
    }

    public override void Run()
    {
        base.Run();

        double remainingTime = this.reportEndTime - Game.Time;
        // For simulated encounters the end time equals the start time, so the first Run already
        // moves on.
        if (remainingTime <= 0.0)
        {
            this.BattleEncounter.PostStateChange(typeof(BattleEncounterState_Terminate));
        }
    }

    private double reportEndTime;
}
