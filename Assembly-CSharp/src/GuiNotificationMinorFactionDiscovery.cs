/*
 * Notification for discovering a minor faction that opens the minor faction discovery panel and
 * pops up when its setting is on. Events with no minor faction are refused before they reach the
 * base.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationMinorFactionDiscovery : GuiNotification
{
	public GuiNotificationMinorFactionDiscovery()
	{
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationMinorFactionDiscovery;
		base.GuiNotificationPanelType = typeof(NotificationPanelMinorFactionDiscovery);
	}

	public override bool LoadEvent(global::Cyrotor.Unity.Event.Event notification)
	{
		if (notification is EventMinorFactionDiscovery)
		{
			EventMinorFactionDiscovery eventMinorFactionDiscovery = notification as EventMinorFactionDiscovery;
			if (eventMinorFactionDiscovery != null && eventMinorFactionDiscovery.MinorFaction == null)
			{
				return false;
			}
			return base.LoadEvent(notification);
		}
		return false;
	}
}
