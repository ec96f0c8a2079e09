/*
 * Drives the deployment-phase controls of a battle. Init supplies the encounter and the player's
 * contenders. Showing the panel refreshes the launch button, subscribes to deployment-time changes
 * and starts a countdown bar. Forward, backward and reset post one OrderChangeDeployment per own
 * contender, while launch posts OrderReadyForBattle per player contender and refreshes on each
 * order response. Each deployment-time change restarts the countdown, and hiding unbinds the event
 * and stops the countdown coroutine. Init must come before showing, because OnShow reads Encounter
 * directly.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using System.Collections.Generic;
using UnityEngine;

public class BattleDeploymentPanel : GuiPlayerControllerPanel
{
    public Encounter Encounter { get; private set; }

    public List<Contender> PlayerContenders { get; private set; }

    public void Init(Encounter encounter, List<Contender> playerContenders)
    {
        this.Encounter = encounter;
        this.PlayerContenders = playerContenders;
    }

    /// <summary>
    /// Reports every cancel request as handled, so while this panel is visible the parent stops
    /// there.
    /// </summary>
    public override bool HandleCancelRequest()
    {
        return true;
    }

    public override void Unbind()
    {
        // Guarded on Encounter so a second Unbind does not touch the event again, for example the
        // one OnHide makes after the parent has already unbound the panel.
        if (this.Encounter != null)
        {
            this.Encounter.DeployementPhaseTimeChanged -= Encounter_DeployementPhaseTimeChanged;
            this.Encounter = null;
            this.PlayerContenders = null;
        }
    }

    public override void RefreshContent()
    {
        Contender contender = PlayerContenders[0];

        // The controls are live only while the first player contender is still in Deployment. Once
        // it has left that state, the label switches to the waiting text and all four buttons are
        // disabled.
        bool isAllowedToPerform = contender.ContenderState == ContenderState.Deployment;

        if (isAllowedToPerform == true)
        {
            this.LaunchButtonLabel.Text = AgeLocalizer.Instance.LocalizeString("%BattleDeploymentReadyTitle");
            this.LaunchButton.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%BattleDeploymentReadyDescription");
        }
        else
        {
            this.LaunchButtonLabel.Text = AgeLocalizer.Instance.LocalizeString("%BattleLaunchWaitingForOtherTitle");
            this.LaunchButton.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%BattleLaunchWaitingForOtherDescription");
        }

        this.LaunchButton.AgeTransform.Enable = isAllowedToPerform;
        this.ForwardButton.AgeTransform.Enable = isAllowedToPerform;
        this.BackwardButton.AgeTransform.Enable = isAllowedToPerform;
        this.ResetButton.AgeTransform.Enable = isAllowedToPerform;
    }

    protected override IEnumerator OnHide(bool instant)
    {
        this.Unbind();

        // StartCountdown starts the countdown by name, so it stops by the same name.
        this.StopCoroutine("RunCountdown");

        yield return base.OnHide(instant);
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

        this.RefreshContent();

        // Subscribed only after the base show and the first refresh, and removed again in Unbind.
        // Init does not subscribe, so the handler is attached only while the panel is shown.
        this.Encounter.DeployementPhaseTimeChanged += Encounter_DeployementPhaseTimeChanged;

        this.StartCountdown();
    }

    private void StartCountdown()
    {
        // Stopping first keeps at most one countdown running when a time change restarts it.
        this.StopCoroutine("RunCountdown");

        // A phase whose end time has already passed gets no bar at all.
        if (this.Encounter.DeployementPhaseTime.EndTime > global::Game.Time)
        {
            this.DurationProgress.Visible = true;
            // Started by method name with one argument so the string-based StopCoroutine calls
            // here and in OnHide can stop it.
            this.StartCoroutine("RunCountdown", this.Encounter.DeployementPhaseTime);
        }
        else
        {
            this.DurationProgress.Visible = false;
        }
    }

    private IEnumerator RunCountdown(Encounter.PhaseTime phaseTime)
    {
        this.DurationProgress.PercentRight = 100f;

        // The bar fills from the left as time runs out: with a 30 s duration and 12 s left,
        // PercentLeft is (1 - 12/30) * 100 = 60. The last pass sees a delta of zero or less, so
        // the bar ends at 100 or above before the loop exits.
        double baseDelta = phaseTime.Duration;
        double delta = phaseTime.EndTime - global::Game.Time;

        while (delta > 0)
        {
            delta = phaseTime.EndTime - global::Game.Time;
            this.DurationProgress.PercentLeft = (float)(1.0f - (delta / baseDelta)) * 100f;
            yield return null;
        }

        yield break;
    }

    private void Encounter_DeployementPhaseTimeChanged(object sender, DeployementPhaseTimeChangedEventArgs e)
    {
        this.StartCountdown();
    }

    private void OnBackwardCB(GameObject obj)
    {
        if (this.PlayerContenders.Count == 0)
        {
            return;
        }

        this.ChangeDeployment(OrderChangeDeployment.ChangeAction.Backward);
    }

    private void OnForwardCB(GameObject obj)
    {
        if (PlayerContenders.Count == 0)
        {
            return;
        }

        this.ChangeDeployment(OrderChangeDeployment.ChangeAction.Forward);
    }

    private void OnLaunchCB(GameObject obj)
    {
        if (PlayerContenders.Count == 0)
        {
            return;
        }

        for (int i = 0; i < PlayerContenders.Count; i++)
        {
            // Sends one ready order per player contender. Each response calls RefreshContent, so
            // the label flips to the waiting text once the contender leaves Deployment.
            var order = new OrderReadyForBattle(Encounter.GUID, PlayerContenders[i].GUID);
            Ticket ticket = null;
            this.PlayerController.PostOrder(order, out ticket, OnOrderResponse);
        }
    }

    private void OnOrderResponse(object sender, TicketRaisedEventArgs args)
    {
        RefreshContent();
    }

    private void OnResetCB(GameObject obj)
    {
        if (PlayerContenders.Count == 0)
        {
            return;
        }

        this.ChangeDeployment(OrderChangeDeployment.ChangeAction.Reset);
    }

    private void ChangeDeployment(OrderChangeDeployment.ChangeAction deploymentAction)
    {
        // Posts one order per contender the encounter reports for this panel's empire, which is a
        // lookup separate from PlayerContenders; the count guard in the button callbacks checks
        // only the latter. No response callback is passed, unlike the launch orders.
        var contenders = this.Encounter.GetOwnContenderFromEmpire(this.Empire);

        foreach (var contender in contenders)
        {
            var order = new OrderChangeDeployment(this.Encounter.GUID, contender.GUID, deploymentAction);
            this.PlayerController.PostOrder(order);
        }
    }

    #region Fields

    public AgeControlButtonRadial ForwardButton;
    public AgeControlButtonRadial BackwardButton;
    public AgeControlButtonRadial ResetButton;
    public AgeControlButtonRadial LaunchButton;

    public AgePrimitiveLabel LaunchButtonLabel;
    public AgeTransform DurationProgress;

    #endregion
}
