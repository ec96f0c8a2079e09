/*
 * Hero notification that opens the hero update panel and pops up automatically only when the
 * setting for injured heroes is on.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public class GuiNotificationHeroInjured : GuiNotificationHeroBase
{
	public GuiNotificationHeroInjured()
	{
		base.GuiNotificationPanelType = typeof(NotificationPanelHeroUpdate);
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationHeroInjured;
	}
}
