/*
 * Shows a diplomatic contract whose state changed, taking the contract from the notification's
 * raised event and handing it to an embedded ContractPanel. While the contract is still proposed,
 * the answer buttons post a state-change order for it. When that order's ticket is raised, the
 * panel hides and, if the contract is then under negotiation, the negotiation screen opens.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Session;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NotificationPanelDiplomaticContractStateChange : NotificationPanelBase
{
	public AgeTransform DescriptionGroup;

	public AgeControlScrollView DescriptionSW;

	public AgePrimitiveLabel Description;

	public AgeTransform AnswerButtonsGroup;

	public AgeTransform CounterOfferButton;

	public ContractPanel ContractPanel;

	private DiplomaticContract diplomaticContract;

	protected override IEnumerator OnHide(bool instant)
	{
		// The embedded contract panel is hidden and unbound before the base hide, undoing the Bind
		// and Show made in OnShow.
		this.ContractPanel.Hide(instant);
		this.ContractPanel.Unbind();
		yield return base.OnHide(instant);
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (this.guiNotification != null && this.notificationItem != null)
		{
			// The notification and its event are cast without checks, so this panel expects a
			// contract state change notification.
			GuiNotificationDiplomaticContractStateChange guiNotificationContractStateChange = this.guiNotification as GuiNotificationDiplomaticContractStateChange;
			EventDiplomaticContractStateChange eventContractStateChange = guiNotificationContractStateChange.RaisedEvent as EventDiplomaticContractStateChange;
			this.diplomaticContract = eventContractStateChange.DiplomaticContract;
			this.SetHeader();
			this.Title.Text = this.Title.Text + " : " + this.diplomaticContract.EmpireWhichProposes.LocalizedName;
			this.UpdateImmersiveImage();
			// The receiving empire is passed before the proposing one.
			this.ContractPanel.Bind(this.diplomaticContract, this.diplomaticContract.EmpireWhichReceives, this.diplomaticContract.EmpireWhichProposes);
			this.ContractPanel.Show(new object[]
			{
				base.gameObject
			});
			this.ContractPanel.RefreshContent();
			// Answer buttons appear only for a contract still in the Proposed state.
			this.AnswerButtonsGroup.Visible = (this.diplomaticContract.State == DiplomaticContractState.Proposed);
			this.CounterOfferButton.Enable = ((int)Cyrotor.Unity.Framework.Application.Version.Accessibility <= 0);
		}
		yield break;
	}

	private void OnRefuseCB(GameObject obj)
	{
		this.OrderChangeDiplomaticContractState(DiplomaticContractState.Refused);
	}

	private void OnAcceptCB(GameObject obj)
	{
		this.OrderChangeDiplomaticContractState(DiplomaticContractState.Signed);
	}

	private void OnCounterProposalCB(GameObject obj)
	{
		this.OrderChangeDiplomaticContractState(DiplomaticContractState.Negotiation);
	}

	private void OrderChangeDiplomaticContractState(DiplomaticContractState diplomaticContractState)
	{
		// Orders are posted only for a proposed contract and only when the active player's empire
		// is the receiver; any other click does nothing.
		if (this.diplomaticContract.State != DiplomaticContractState.Proposed)
		{
			return;
		}
		IPlayerControllerRepositoryService service = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
		PlayerController activePlayerController = service.ActivePlayerController;
		if (this.diplomaticContract.EmpireWhichReceives.Index != activePlayerController.Empire.Index)
		{
			return;
		}
		OrderChangeDiplomaticContractState order = new OrderChangeDiplomaticContractState(this.diplomaticContract, diplomaticContractState);
		Ticket ticket;
		activePlayerController.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnChangeDiplomaticContractState));
	}

	private void OnChangeDiplomaticContractState(object sender, TicketRaisedEventArgs ticketRaisedEventArgs)
	{
		this.Hide(false);
		// The state is read after the ticket is raised, so the negotiation screen opens for the
		// receiving empire only when the contract is in Negotiation at that point.
		if (this.diplomaticContract.State == DiplomaticContractState.Negotiation)
		{
			base.GuiService.GetGuiPanel<GameNegotiationScreen>().ShowOrRefresh(new object[]
			{
				this.diplomaticContract.EmpireWhichReceives
			});
		}
	}

	private void UpdateImmersiveImage()
	{
		GuiElement guiElement;
		if (base.GuiService.GuiPanelHelper.TryGetGuiElement(this.diplomaticContract.EmpireWhichProposes.Faction.Affinity.Name, out guiElement))
		{
			Texture2D inlineHelp;
			if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.NegotiationLarge, out inlineHelp))
			{
				this.ImmersiveImage.Image = inlineHelp;
			}
		}
	}
}
