/*
 * Hero notification that opens the hero update panel and pops up automatically only when the
 * setting for recovered heroes is on.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public class GuiNotificationHeroRecovered : GuiNotificationHeroBase
{
	public GuiNotificationHeroRecovered()
	{
		base.GuiNotificationPanelType = typeof(NotificationPanelHeroUpdate);
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationHeroRecovered;
	}
}
