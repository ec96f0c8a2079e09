/*
 * Hero notification that opens the hero update panel and pops up automatically only when the
 * setting for available heroes is on.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public class GuiNotificationHeroAvailable : GuiNotificationHeroBase
{
	public GuiNotificationHeroAvailable()
	{
		base.GuiNotificationPanelType = typeof(NotificationPanelHeroUpdate);
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationHeroAvailable;
	}
}
