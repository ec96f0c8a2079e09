/*
 * Pre-battle countdown. Begin sets an end time 5 seconds ahead (0 for simulated encounters), posts
 * OrderPrepareForBattle, and for instant or simulated encounters marks deployment finished for
 * each contender. Run moves to Battle once every contender reports
 * ReadyForBattle_DeploymentFinished.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class BattleEncounterState_Countdown : BattleEncounterState
{
    public const double Duration = 5.0;
    private int counter = -1;

    public BattleEncounterState_Countdown(BattleEncounter battleEncounter) : base(battleEncounter)
    {
    }

    private int Counter
    {
        set
        {
            if (this.counter != value)
            {
                this.counter = value;
            }
        }
    }

    private double EndTime { get; set; }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);
        this.EndTime = Game.Time;
        double delay = 5.0;
        if (this.BattleEncounter.OrderCreateEncounter.Simulated)
        {
            delay = 0.0;
        }
        this.EndTime += delay;
        PlayerController playerController = this.BattleEncounter.PlayerController;
        if (playerController != null)
        {
            OrderPrepareForBattle order = new OrderPrepareForBattle(this.BattleEncounter.EncounterGUID);
            playerController.PostOrder(order);
            // Instant and simulated encounters have no player deployment step, so deployment is
            // marked finished here for each contender.
            if (this.BattleEncounter.OrderCreateEncounter.Instant || this.BattleEncounter.OrderCreateEncounter.Simulated)
            {
                for (int index = 0; index < this.BattleEncounter.BattleContenders.Count; index++)
                {
                    this.BattleEncounter.SetDeploymentFinished(this.BattleEncounter.BattleContenders[index].GUID);
                }
            }
        }
    }

    public override void Run()
    {
        base.Run();

        // Starts true, so an encounter with no contenders advances on the first Run.
        bool ready = true;
        for (int index = 0; index < this.BattleEncounter.BattleContenders.Count; index++)
        {
            if (this.BattleEncounter.BattleContenders[index].ContenderState != ContenderState.ReadyForBattle_DeploymentFinished)
            {
                ready = false;
            }
        }

        if (ready)
        {
            this.BattleEncounter.PostStateChange(typeof(BattleEncounterState_Battle));
        }
    }
}
