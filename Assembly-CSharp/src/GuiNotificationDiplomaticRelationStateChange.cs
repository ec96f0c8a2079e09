/*
 * Notification for the active player when its diplomatic relation with another empire changes; it
 * opens the diplomatic relation panel. LoadEvent filters events before they reach the base: the
 * other empire must be set, the event must belong to the active player's empire and not concern
 * that empire itself, and the previous state must not be Unknown. FormatDescription fills the
 * localized format with the other empire's name as {0} and its faction's name as {1}.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;

public class GuiNotificationDiplomaticRelationStateChange : GuiNotification
{
	public GuiNotificationDiplomaticRelationStateChange()
	{
		base.GuiNotificationPanelType = typeof(NotificationPanelDiplomaticRelationStateChange);
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationDiplomaticRelationStateChange;
	}

	public override string FormatDescription(string baseFormat, IGuiService guiService)
	{
		EventDiplomaticRelationStateChange eventDiplomaticRelationStateChange = base.RaisedEvent as EventDiplomaticRelationStateChange;
		if (eventDiplomaticRelationStateChange != null && eventDiplomaticRelationStateChange.EmpireWithWhichTheStatusChange != null)
		{
			return string.Format(AgeLocalizer.Instance.LocalizeString(baseFormat), eventDiplomaticRelationStateChange.EmpireWithWhichTheStatusChange.LocalizedName, eventDiplomaticRelationStateChange.EmpireWithWhichTheStatusChange.Faction.LocalizedName);
		}
		// Returned unlocalized when the raised event is missing or has no other empire.
		return "Invalid empire for diplomatic change";
	}

	public override bool LoadEvent(global::Cyrotor.Unity.Event.Event notification)
	{
		if (notification is EventDiplomaticRelationStateChange)
		{
			EventDiplomaticRelationStateChange eventDiplomaticRelationStateChange = notification as EventDiplomaticRelationStateChange;
			if (eventDiplomaticRelationStateChange != null)
			{
				if (eventDiplomaticRelationStateChange.EmpireWithWhichTheStatusChange == null)
				{
					return false;
				}
				// Without a player controller service or an active controller, the event is
				// refused and no notification is made.
				IGameService service = Services.GetService<IGameService>();
				IPlayerControllerRepositoryService service2 = service.Game.Services.GetService<IPlayerControllerRepositoryService>();
				if (service2 == null || service2.ActivePlayerController == null)
				{
					return false;
				}
				Empire empire = service2.ActivePlayerController.Empire as Empire;
				if (empire == null || eventDiplomaticRelationStateChange.Empire != empire)
				{
					return false;
				}
				if (eventDiplomaticRelationStateChange.EmpireWithWhichTheStatusChange == empire)
				{
					return false;
				}
				// Changes that leave the Unknown state are dropped, so only changes between known
				// states reach the base.
				if (eventDiplomaticRelationStateChange.PreviousDiplomaticRelationStateName == DiplomaticRelationState.Names.Unknown)
				{
					return false;
				}
			}
			return base.LoadEvent(notification);
		}
		return false;
	}
}
