/*
 * Creates a high-priority bailiff warning notification whose automatic popup follows the settings
 * service.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class GuiNotificationBailiffWarning : GuiNotification
{
	public GuiNotificationBailiffWarning()
	{
		base.Priority = GuiNotificationPriority.High;
		autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationBailiffWarning;
		base.GuiNotificationPanelType = typeof(NotificationPanelBailiffWarning);
	}
}
