/*
 * Sets up a luxury-resource discovery notification: the settings service decides whether it pops
 * up automatically, and it opens a NotificationPanelResourceTypeLuxuryDiscovered.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationResourceTypeLuxuryDiscovered : GuiNotificationResourceDiscovered
{
	public GuiNotificationResourceTypeLuxuryDiscovered()
		: base()
	{
		IGuiNotificationSettingsService guiNotificationSettingsService = Services.GetService<IGuiNotificationSettingsService>();
		base.autoshow = guiNotificationSettingsService.AutoPopupNotificationResourceTypeLuxuryDiscovered;

		base.GuiNotificationPanelType = typeof(NotificationPanelResourceTypeLuxuryDiscovered);
	}
}
