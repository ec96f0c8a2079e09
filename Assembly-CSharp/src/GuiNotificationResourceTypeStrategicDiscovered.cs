/*
 * Sets up a strategic-resource discovery notification: the settings service decides whether it
 * pops up automatically, and it opens a NotificationPanelResourceTypeStrategicDiscovered.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationResourceTypeStrategicDiscovered : GuiNotificationResourceDiscovered
{
	public GuiNotificationResourceTypeStrategicDiscovered()
		: base()
	{
		IGuiNotificationSettingsService guiNotificationSettingsService = Services.GetService<IGuiNotificationSettingsService>();
		base.autoshow = guiNotificationSettingsService.AutoPopupNotificationResourceTypeStrategicDiscovered;

		base.GuiNotificationPanelType = typeof(NotificationPanelResourceTypeStrategicDiscovered);
	}
}
