/*
 * Drives the targeting-phase controls. Init sets the player's contenders and the encounter, whose
 * setter moves the TargetingPhaseStart subscription. Showing starts a countdown bar for the
 * encounter's targeting time and refreshes the ready button. Each new targeting phase stops the
 * running countdown and starts a fresh one from the updated time. The ready button posts
 * OrderReadyForNextPhase for own contenders still in targeting. Hiding unbinds, which detaches the
 * event, and stops the stored coroutine handle.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class BattleTargetingPanel : GuiPlayerControllerPanel
{
    public Encounter Encounter
    {
        get
        {
            return this.encounter;
        }

        private set
        {
            // Detaches from the previous encounter before replacing it, so no handler is left on
            // an old encounter. Assigning null therefore unsubscribes.
            if (this.encounter != null)
            {
                this.Encounter.TargetingPhaseStart -= this.Encounter_TargetingPhaseStart;
            }

            this.encounter = value;

            if (this.encounter != null)
            {
                this.Encounter.TargetingPhaseStart += this.Encounter_TargetingPhaseStart;
            }
        }
    }

    public List<Contender> PlayerContenders { get; private set; }

    public void Init(Encounter encounter, List<Contender> playerContenders)
    {
        this.Encounter = encounter;
        this.PlayerContenders = playerContenders;
    }

    public override bool HandleCancelRequest()
    {
        return true;
    }

    public override void Unbind()
    {
        if (this.Encounter != null)
        {
            // Clearing Encounter through its setter is what removes the TargetingPhaseStart
            // handler.
            this.Encounter = null;
            this.PlayerContenders = null;
        }
    }

    public override void RefreshContent()
    {
        Contender contender = PlayerContenders[0];

        // The button is ready only while the first player contender is in
        // TargetingPhaseInProgress. After that contender reports ready, the button shows the
        // waiting text and is disabled.
        bool isReadyForNextPhase = contender.ContenderState == ContenderState.TargetingPhaseInProgress;

        if (isReadyForNextPhase)
        {
            this.ReadyButtonLabel.Text = AgeLocalizer.Instance.LocalizeString("%BattleTargetingReadyTitle");
            this.ReadyButton.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%BattleTargetingReadyDescription");
        }
        else
        {
            this.ReadyButtonLabel.Text = AgeLocalizer.Instance.LocalizeString("%BattleLaunchWaitingForOtherTitle");
            this.ReadyButton.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%BattleLaunchWaitingForOtherDescription");
        }

        this.ReadyButton.AgeTransform.Enable = isReadyForNextPhase;
    }

    protected override IEnumerator OnHide(bool instant)
    {
        this.Unbind();

        // The handle is kept so this exact coroutine can be stopped; nulling it marks that none is
        // running.
        if (this.countdownCoroutine != null)
        {
            this.StopCoroutine(this.countdownCoroutine);
            this.countdownCoroutine = null;
        }

        yield return base.OnHide(instant);
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

        // The countdown starts before the first refresh, and both wait until the base show
        // completes.
        this.StartCountdown();

        this.RefreshContent();
    }

    private void Encounter_TargetingPhaseStart(object sender, TargetingPhaseStartEventArgs e)
    {
        if (this.countdownCoroutine != null)
        {
            this.StopCoroutine(this.countdownCoroutine);
            this.countdownCoroutine = null;
        }
        this.StartCountdown();
    }

    private void StartCountdown()
    {
        // Does not stop an earlier countdown itself, so callers clear countdownCoroutine first, as
        // the phase-start handler does. OnHide leaves it null for the next show.
        if (this.Encounter.TargetingPhaseTime.EndTime > global::Game.Time)
        {
            this.DurationProgress.Visible = true;
            this.countdownCoroutine = this.StartCoroutine(this.RunCountdown(this.Encounter.TargetingPhaseTime));
        }
        else
        {
            this.DurationProgress.Visible = false;
        }
    }

    private IEnumerator RunCountdown(Encounter.PhaseTime phaseTime)
    {
        this.DurationProgress.PercentRight = 100f;

        double baseDelta = phaseTime.Duration;
        double delta = phaseTime.EndTime - global::Game.Time;

        while (delta > 0)
        {
            delta = phaseTime.EndTime - global::Game.Time;
            // With a 20 s phase and 5 s left, PercentLeft is (1 - 5/20) * 100 = 75, while the
            // right edge stays fixed at 100.
            this.DurationProgress.PercentLeft = (float)(1.0f - (delta / baseDelta)) * 100f;
            yield return null;
        }

        yield break;
    }

    private void OnOffensiveCB(GameObject obj)
    {
        if (this.PlayerContenders.Count == 0)
        {
            return;
        }
    }

    private void OnDefensiveCB(GameObject obj)
    {
        if (this.PlayerContenders.Count == 0)
        {
            return;
        }
    }

    private void OnHoldPositionCB(GameObject obj)
    {
        if (this.PlayerContenders.Count == 0)
        {
            return;
        }
    }

    private void OnReadyCB(GameObject obj)
    {
        if (this.PlayerContenders.Count == 0)
        {
            return;
        }

        // Orders go to contenders the encounter reports for this empire, filtered to those still
        // in targeting, so a contender that is already ready gets no second order.
        var contenders = this.Encounter.GetOwnContenderFromEmpire(this.Empire);

        foreach (var contender in contenders)
        {
           if (contender.ContenderState == ContenderState.TargetingPhaseInProgress)
            {
               var order = new OrderReadyForNextPhase(this.Encounter.GUID, contender.GUID);
               this.PlayerController.PostOrder(order);
            }
        }
    }

    #region Fields

    public AgeControlButtonRadial ReadyButton;

    public AgePrimitiveLabel ReadyButtonLabel;
    public AgeTransform DurationProgress;

    private Encounter encounter;

    /// <summary>
    /// Handle of the running countdown, or null when none runs.
    /// </summary>
    private Coroutine countdownCoroutine;

    #endregion
}
