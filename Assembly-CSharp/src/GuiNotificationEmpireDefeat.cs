/*
 * Low-priority notification for an eliminated empire that opens the empire defeat panel. While it
 * is unread it blocks the end of the turn. Its text names the eliminated empire as {0} and that
 * empire's faction as {1}.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationEmpireDefeat : GuiNotification
{
	public GuiNotificationEmpireDefeat()
	{
		this.Priority = GuiNotification.GuiNotificationPriority.Low;
		base.GuiNotificationPanelType = typeof(NotificationPanelEmpireDefeat);
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationEmpireDefeat;
	}

	public override bool CanProcessEndTurn()
	{
		return !base.Unread;
	}

	public override string FormatDescription(string baseFormat, IGuiService guiService)
	{
		EventEmpireEliminated eventEmpireEliminated = base.RaisedEvent as EventEmpireEliminated;
		if (eventEmpireEliminated != null && eventEmpireEliminated.EliminatedEmpire != null)
		{
			Empire empire = eventEmpireEliminated.EliminatedEmpire as Empire;
			return string.Format(AgeLocalizer.Instance.LocalizeString(baseFormat), empire.LocalizedName, empire.Faction.LocalizedName);
		}
		// An event with no eliminated empire gives an empty description.
		return string.Empty;
	}

	public override bool LoadEvent(global::Cyrotor.Unity.Event.Event notification)
	{
		// Any other event type returns false without reaching the base.
		return notification is EventEmpireEliminated && base.LoadEvent(notification);
	}
}
