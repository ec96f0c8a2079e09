/*
 * Shows an alert notification. After the base OnShow, and only when a notification and its item
 * are set, it fills the header. For a GuiNotificationAlert it also puts the EventAlert message
 * into the description and scrolls the view back to the top.
 */
using System.Collections;

using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class NotificationPanelAlert : NotificationPanelBase
{
	public AgeControlScrollView DescriptionSW;
	public AgePrimitiveLabel Description;

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);

		if (this.guiNotification != null && this.notificationItem != null)
		{
			SetHeader();

			GuiNotificationAlert guiNotificationAlert = this.guiNotification as GuiNotificationAlert;
			if (guiNotificationAlert != null)
			{
				this.Description.Text = (guiNotificationAlert.RaisedEvent as EventAlert).Message;
				this.DescriptionSW.ResetUp();
			}
		}
	}
}
