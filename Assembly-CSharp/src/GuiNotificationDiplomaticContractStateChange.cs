/*
 * Turns diplomatic-contract state-change events into notifications, but only those whose receiving
 * empire belongs to the active player. The constructor sets the panel type and reads the
 * auto-popup setting, and LoadEvent decides which events are accepted. GetGuiElementName and
 * FormatDescription then read the accepted event to pick a visual variant and to fill the
 * localized text with the proposer's name.
 */
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;

public class GuiNotificationDiplomaticContractStateChange : GuiNotification
{
	public GuiNotificationDiplomaticContractStateChange()
	{
		base.GuiNotificationPanelType = typeof(NotificationPanelDiplomaticContractStateChange);
		// The setting is read once here, so each instance keeps the value it had when it was
		// built.
		autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationDiplomaticContractStateChange;
	}

	public override string FormatDescription(string baseFormat, IGuiService guiService)
	{
		EventDiplomaticContractStateChange raisedEvent = base.RaisedEvent as EventDiplomaticContractStateChange;
		if (raisedEvent == null || raisedEvent.DiplomaticContract == null || raisedEvent.DiplomaticContract.EmpireWhichProposes == null)
		{
			// This fallback is returned as is and is not passed through the localizer.
			return "Invalid empire for diplomatic change";
		}
		return string.Format(AgeLocalizer.Instance.LocalizeString(baseFormat), new object[1] { raisedEvent.DiplomaticContract.EmpireWhichProposes.LocalizedName });
	}

	public override string GetGuiElementName()
	{
		EventDiplomaticContractStateChange raisedEvent = base.RaisedEvent as EventDiplomaticContractStateChange;
		DiplomaticContract diplomaticContract = raisedEvent.DiplomaticContract;
		if (diplomaticContract.EmpireWhichProposes == null)
		{
			return string.Empty;
		}
		// When the proposer differs from the initiator, every state maps to the one
		// CounterProposal element instead of a per-state element.
		if (diplomaticContract.EmpireWhichProposes != diplomaticContract.EmpireWhichInitiated)
		{
			return base.GetGuiElementName() + "CounterProposal";
		}
		// The suffix is the enum member name, so a base name "X" becomes "X" followed by the
		// state's name.
		return base.GetGuiElementName() + raisedEvent.DiplomaticContract.State.ToString();
	}

	public override bool LoadEvent(global::Cyrotor.Unity.Event.Event notification)
	{
		if (notification is EventDiplomaticContractStateChange)
		{
			EventDiplomaticContractStateChange stateChangeEvent = notification as EventDiplomaticContractStateChange;
			if (stateChangeEvent != null)
			{
				if (stateChangeEvent.DiplomaticContract == null)
				{
					return false;
				}
				if (stateChangeEvent.DiplomaticContract.EmpireWhichProposes == null)
				{
					return false;
				}
				IGameService gameService = Services.GetService<IGameService>();
				IPlayerControllerRepositoryService playerControllerRepositoryService = ((IServiceProvider)gameService.Game.Services).GetService<IPlayerControllerRepositoryService>();
				if (playerControllerRepositoryService == null || playerControllerRepositoryService.ActivePlayerController == null)
				{
					return false;
				}
				Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
				if (empire == null)
				{
					return false;
				}
				// Proposers and any other empires are rejected, so only the receiving player is
				// shown the notification.
				if (stateChangeEvent.DiplomaticContract.EmpireWhichReceives != empire)
				{
					return false;
				}
			}
			// The base loader runs only after every check above has passed.
			return base.LoadEvent(notification);
		}
		return false;
	}
}
