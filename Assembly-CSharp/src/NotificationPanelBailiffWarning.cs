/*
 * Shows the bailiff warning. It acts only when the notification is a GuiNotificationBailiffWarning
 * and a GUI element matches its event name. The title then takes that element's description, and
 * the body is set to a fixed localization key and scrolled to the top.
 */
using System.Collections;

using Cyrotor;
using Cyrotor.Unity.Gui;

public class NotificationPanelBailiffWarning : NotificationPanelBase
{
	public AgeControlScrollView DescriptionSW;
	public AgePrimitiveLabel Description;

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);

		if (this.guiNotification != null && this.notificationItem != null)
		{
			GuiNotificationBailiffWarning guiNotificationBailiffWarning = this.guiNotification as GuiNotificationBailiffWarning;
			GuiElement guiElement;
			if (guiNotificationBailiffWarning != null && this.GuiService.GuiPanelHelper.TryGetGuiElement(guiNotificationBailiffWarning.RaisedEvent.EventName, out guiElement))
			{
				this.Title.Text = guiElement.Description;

				this.Description.AgeTransform.Height = this.DescriptionSW.Viewport.Height;

				// The key string is assigned directly, without a LocalizeString call here.
				this.Description.Text = "%NotificationBailiffWarningLongDescription";
				this.DescriptionSW.ResetUp();
			}
		}
	}
}
