/*
 * Shows a bailiff report notification whose auction instructions are taken from the event and
 * ordered by priority. Whether it pops up automatically comes from the notification settings.
 */
using System;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using System.Collections.Generic;

public class GuiNotificationBailiffReport : GuiNotification
{
	public List<AuctionInstruction> Instructions { get; private set; }

	public GuiNotificationBailiffReport()
	{
		base.Priority = GuiNotificationPriority.High;
		// The setting is read once, at construction, so a later change does not affect this
		// instance.
		autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationBailiffReport;
		base.GuiNotificationPanelType = typeof(NotificationPanelBailiffReport);
	}

	public override bool LoadEvent(Cyrotor.Unity.Event.Event notification)
	{
		if (notification is EventBailiffReport)
		{
			EventBailiffReport eventBailiffReport = notification as EventBailiffReport;
			Instructions = eventBailiffReport.AuctionInstructions;
			// This sorts the event's own list in place, ascending by integer priority. List.Sort
			// is unstable, so instructions with equal priority may change their relative order.
			Instructions.Sort((AuctionInstruction left, AuctionInstruction right) => ((int)left.Priority).CompareTo((int)right.Priority));
			return base.LoadEvent(notification);
		}
		return false;
	}
}
