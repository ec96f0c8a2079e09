/*
 * Runs the battle itself. Begin loads the "Default" battle sequence, builds a BattleController for
 * this encounter, subscribes to its round, targeting and end events, and marks contenders
 * RoundInProgress. Run advances the controller each step; a failure during setup or update sends
 * the encounter to Terminate. The round and targeting handlers are coroutines that post an order
 * and yield until every contender reaches a given state. BattleEnd posts the final report, tears
 * down the controller and moves to Report.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Extensions;

public class BattleEncounterState_Battle : BattleEncounterState
{
    /// <summary>
    /// Key looked up in the BattleSequence database; if it is missing, the encounter ends without
    /// fighting.
    /// </summary>
    public static readonly StaticString DefaultBattleSequenceName = "Default";

    public BattleEncounterState_Battle(BattleEncounter battleEncounter) : base(battleEncounter)
    {
    }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);

        var battleSequencesDatabase = Databases.GetDatabase<BattleSequence>(false);
        // A missing database or sequence ends the encounter instead of leaving it stuck in this
        // state.
        if (battleSequencesDatabase == null)
        {
            this.BattleEncounter.PostStateChange(typeof(BattleEncounterState_Terminate));
            return;
        }

        if (battleSequencesDatabase.TryGetValue(DefaultBattleSequenceName, out this.battleSequence) == false)
        {
            this.BattleEncounter.PostStateChange(typeof(BattleEncounterState_Terminate));
            return;
        }
        // Any exception thrown while building the controller ends the encounter; the handlers are
        // not yet subscribed at that point.
        try
        {
            this.battleController = new BattleController(this.BattleEncounter, this.battleSequence, 7331);
        }
        catch (System.Exception)
        {
            this.BattleEncounter.PostStateChange(typeof(BattleEncounterState_Terminate));
            return;
        }

        // Subscribed only after construction succeeds, so every exit path that unsubscribes has a
        // live controller to work on.
        this.battleController.RoundUpdate += this.BattleController_RoundUpdate;
        this.battleController.BattleEnd += this.BattleController_BattleEnd;
        this.battleController.TargetingPhase += this.BattleController_TargetingPhase;
        for (int index = 0; index < this.BattleEncounter.BattleContenders.Count; index++)
        {
            this.BattleEncounter.BattleContenders[index].ContenderState = ContenderState.RoundInProgress;
        }
    }

    /// <summary>
    /// Forwards a contender's strategy change to the simulation. Returns false when no battle is
    /// running, which covers a failed Begin and the time after the battle has ended.
    /// </summary>
    public bool ChangeStrategy(BattleContender battleContender, StaticString strategy)
    {
        if (this.battleController == null || this.battleController.BattleSimulation == null)
        {
            return false;
        }

        return this.battleController.BattleSimulation.ChangeStrategy(battleContender, strategy);
    }

    /// <summary>
    /// Same guard as ChangeStrategy, but applies the strategy to a single unit identified by its
    /// GUID.
    /// </summary>
    public bool ChangeUnitStrategy(GameEntityGUID entityGUID, StaticString strategy)
    {
        //just to be save
        if (this.battleController == null || this.battleController.BattleSimulation == null)
        {
            return false;
        }

        return this.battleController.BattleSimulation.ChangeUnitStrategy(entityGUID, strategy);
    }

    /// <summary>
    /// Same guard as ChangeStrategy; gives the unit the targeting intention of its contender.
    /// </summary>
    public bool ChangeUnitTargeting(GameEntityGUID entityGUID, UnitTargetingIntention intention)
    {
        if (this.battleController == null || this.battleController.BattleSimulation == null)
        {
            return false;
        }

        return this.battleController.BattleSimulation.ChangeUnitTargeting(entityGUID, intention);
    }

    /// <summary>
    /// Disposes the controller if it is still held. After a normal finish, BattleEnd has already
    /// disposed it and set it to null.
    /// </summary>
    public override void End(bool abort)
    {
        if(this.battleController != null)
        {
            this.battleController.Dispose();
            this.battleController = null;
        }

        base.End(abort);
    }

    /// <summary>
    /// Forwards a user battle action for the given unit body; returns false when no battle is
    /// running.
    /// </summary>
    public bool ExecuteBattleAction(BattleContender battleContender, BattleActionUser battleActionUser, UnitBodyDefinition unitBodyDefinition)
    {
        //just to be save
        if (this.battleController == null || this.battleController.BattleSimulation == null)
        {
            return false;
        }

        return this.battleController.BattleSimulation.ExecuteBattleActionUser(battleContender, battleActionUser, unitBodyDefinition);
    }

    public override void Run()
    {
        base.Run();

        // Null after a failed Begin or after the battle has ended, so Run does nothing until the
        // posted state change takes effect.
        if(this.battleController == null)
        {
            return;
        }

        // An update exception unsubscribes all three handlers so none fires again, then ends the
        // encounter; disposal is left to End.
        try
        {
            this.battleController.Update();
        }
        catch (Exception)
        {
            this.battleController.RoundUpdate -= this.BattleController_RoundUpdate;
            this.battleController.BattleEnd   -= this.BattleController_BattleEnd;
            this.battleController.TargetingPhase -= this.BattleController_TargetingPhase;
            this.BattleEncounter.PostStateChange(typeof(BattleEncounterState_Terminate));
        }
    }

    /// <summary>
    /// Forwards the priority-target choice to the simulation; returns false when no battle is
    /// running.
    /// </summary>
    public bool SetUnitBodyAsPioritary(BattleContender battleContender, UnitBodyDefinition unitBodyDefinition)
    {
        //just to be save
        if (this.battleController == null || this.battleController.BattleSimulation == null)
        {
            return false;
        }

        return this.battleController.BattleSimulation.SetUnitBodyAsPioritary(battleContender, unitBodyDefinition);
    }

    /// <summary>
    /// Unsubscribes the handlers and drops the controller reference.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (this.battleController != null)
        {
            this.battleController.RoundUpdate     -= this.BattleController_RoundUpdate;
            this.battleController.BattleEnd       -= this.BattleController_BattleEnd;
            this.battleController.TargetingPhase  -= this.BattleController_TargetingPhase;
            this.battleController = null;
        }

        base.Dispose(disposing);
    }

    private void AskForNewStrategy(PlayerController playerController, GameEntityGUID encounterGUID, GameEntityGUID contenderGUID, StaticString strategy)
    {
        OrderChangeStrategy order = new OrderChangeStrategy(encounterGUID, contenderGUID, strategy);
        playerController.PostOrder(order);
    }

    private void AskForNewStrategy(PlayerController playerController, StaticString strategy, bool currentPlayer)
    {
        if (currentPlayer)
        {
            this.AskForNewStrategy(playerController, this.BattleEncounter.EncounterGUID, this.BattleEncounter.BattleContenders[0].GUID, strategy);
        }
        else
        {
            this.AskForNewStrategy(playerController, this.BattleEncounter.EncounterGUID, this.BattleEncounter.BattleContenders[1].GUID, strategy);
        }
    }

    /// <summary>
    /// Sends the final report as a round update that reuses the last round's end time, then tears
    /// down the controller before switching to Report, so End later finds nothing to dispose.
    /// </summary>
    private void BattleController_BattleEnd(object sender, BattleEndHandlerArgs args)
    {
        OrderEncounterRoundUpdate order = new OrderEncounterRoundUpdate(this.BattleEncounter.EncounterGUID, args.Report, this.currentRoundEndTime);
        this.BattleEncounter.PlayerController.PostOrder(order);

        this.battleController.RoundUpdate     -= this.BattleController_RoundUpdate;
        this.battleController.BattleEnd       -= this.BattleController_BattleEnd;
        this.battleController.TargetingPhase  -= this.BattleController_TargetingPhase;
        this.battleController.Dispose();
        this.battleController = null;

        this.BattleEncounter.PostStateChange(typeof(BattleEncounterState_Report));
    }

    private IEnumerator BattleController_RoundUpdate(object sender, BattleRoundUpdateEventArgs args)
    {
        // The round ends RoundDuration after the current time; for example, at time 200 with a
        // duration of 3 it ends at 203.
        this.currentRoundEndTime = Game.Time;
        this.currentRoundEndTime = this.currentRoundEndTime + args.Currentbattlephase.RoundDuration;
        OrderEncounterRoundUpdate orderEncounter = new OrderEncounterRoundUpdate(this.BattleEncounter.EncounterGUID, args.Report, this.currentRoundEndTime);
        this.BattleEncounter.PlayerController.PostOrder(orderEncounter);
        // Waits with no timeout until every contender is ReadyForNextRound, yielding null each
        // time any contender is not.
        bool ready = false;
        while (!ready)
        {
            ready = true;
            for (int i = 0; i < this.BattleEncounter.BattleContenders.Count; i++)
            {
                if (this.BattleEncounter.BattleContenders[i].ContenderState != ContenderState.ReadyForNextRound)
                {
                    ready = false;
                }
            }
            if (!ready)
            {
                yield return null;
            }
        }


        // Posted only after all contenders are ready, which marks the round as finished for them.
        OrderEncounterRoundEnd orderEncounterRoundEnd = new OrderEncounterRoundEnd(this.BattleEncounter.EncounterGUID);
        this.BattleEncounter.PlayerController.PostOrder(orderEncounterRoundEnd);
    }

    private IEnumerator BattleController_TargetingPhase(object sender, RoundReport report)
    {
        // 45 seconds when encounters are timed, otherwise -1, meaning no limit.
        double phaseDuration = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>("Settings/Game/TimedEncounter", false) ? 45.0 : -1.0;

        if (GameManager.Preferences.EnableStepByStepBattle)
        {
            //In case of Step by Step Battle enabled
            //Inifite phase duration
            phaseDuration = -1.0;
        }

        // At time 300 with 45 seconds this gives 345. When the duration is -1 the value is already
        // in the past, but it is only checked when the duration is 0 or more.
        double targetingPhaseTime = Game.Time + phaseDuration;
        // Contenders are set to TargetingPhaseInProgress here and must each reach
        // ReadyForNextPhase to end the wait early.
        this.BattleEncounter.SetContendersState(ContenderState.TargetingPhaseInProgress);
        OrderEncounterTargetingPhaseStart orderTargetingPhaseStart = new OrderEncounterTargetingPhaseStart(this.BattleEncounter.EncounterGUID, targetingPhaseTime, phaseDuration, report);
        this.BattleEncounter.PlayerController.PostOrder(orderTargetingPhaseStart);
        bool ready = false;
        while (!ready)
        {
            ready = true;
            for (int i = 0; i < this.BattleEncounter.BattleContenders.Count; i++)
            {
                if (this.BattleEncounter.BattleContenders[i].ContenderState != ContenderState.ReadyForNextPhase)
                {
                    ready = false;
                }
            }
            if (!ready)
            {
                // A timed phase ends when time runs out, even if some contenders are not ready; an
                // untimed phase waits for all of them.
                if (phaseDuration >= 0)
                {
                    double remainingTime = targetingPhaseTime - Game.Time;
                    ready = (remainingTime <= 0.0);
                }
                if (!ready)
                {
                    yield return null;
                }
            }
        }
    }

    /// <summary>
    /// Non-null only while a battle is active; every public command and Run check it before use.
    /// </summary>
    private BattleController battleController;

    private BattleSequence battleSequence;

    /// <summary>
    /// Written by the round handler and read by BattleEnd, so the final report carries the end time
    /// of the last round.
    /// </summary>
    private double currentRoundEndTime;
}
