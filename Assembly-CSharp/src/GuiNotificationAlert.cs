/*
 * Shows an alert notification automatically at high priority, but only for alert events that carry
 * a non-empty message.
 */
using Cyrotor.Unity.Event;

public class GuiNotificationAlert : GuiNotification
{
	public GuiNotificationAlert()
	{
		base.GuiNotificationPanelType = typeof(NotificationPanelAlert);
		autoshow = true;
		base.Priority = GuiNotificationPriority.High;
	}

	public override bool LoadEvent(Cyrotor.Unity.Event.Event e)
	{
		if (e is EventAlert)
		{
			EventAlert eventAlert = e as EventAlert;
			// An alert with a null or empty message is refused, and the base load never runs.
			if (eventAlert != null && !string.IsNullOrEmpty(eventAlert.Message))
			{
				return base.LoadEvent(e);
			}
		}
		return false;
	}
}
