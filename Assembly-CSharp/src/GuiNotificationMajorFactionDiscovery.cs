/*
 * Notification for discovering another major empire that opens the major faction discovery panel.
 * LoadEvent refuses events that have no discovered empire. The description fills the localized
 * format with that empire's name as {0} and its faction's name as {1}.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationMajorFactionDiscovery : GuiNotification
{
	public GuiNotificationMajorFactionDiscovery()
	{
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationMajorFactionDiscovery;
		base.GuiNotificationPanelType = typeof(NotificationPanelMajorFactionDiscovery);
	}

	public override string FormatDescription(string baseFormat, IGuiService guiService)
	{
		EventMajorFactionDiscovery eventMajorFactionDiscovery = base.RaisedEvent as EventMajorFactionDiscovery;
		if (eventMajorFactionDiscovery != null && eventMajorFactionDiscovery.DiscoveredEmpire != null)
		{
			return string.Format(AgeLocalizer.Instance.LocalizeString(baseFormat), eventMajorFactionDiscovery.DiscoveredEmpire.LocalizedName, eventMajorFactionDiscovery.DiscoveredEmpire.Faction.LocalizedName);
		}
		// Returned unlocalized when the raised event is missing or has no discovered empire.
		return "Invalid faction for major faction discovery";
	}

	public override bool LoadEvent(global::Cyrotor.Unity.Event.Event notification)
	{
		if (notification is EventMajorFactionDiscovery)
		{
			EventMajorFactionDiscovery eventMajorFactionDiscovery = notification as EventMajorFactionDiscovery;
			if (eventMajorFactionDiscovery != null && eventMajorFactionDiscovery.DiscoveredEmpire == null)
			{
				return false;
			}
			return base.LoadEvent(notification);
		}
		return false;
	}
}
