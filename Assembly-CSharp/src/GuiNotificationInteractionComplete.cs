/*
 * Notification for a finished interaction that opens the interaction complete panel. The event
 * must be an EventInteractionComplete. When it is also an EventInteractionSucceeded, only its
 * droppables that support reward allocation are kept, and the event is refused if none remain.
 */
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationInteractionComplete : GuiNotification
{
	public GuiNotificationInteractionComplete()
	{
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationInteractionComplete;
		base.GuiNotificationPanelType = typeof(NotificationPanelInteractionComplete);
	}

	public IDroppable[] Droppables { get; private set; }

	public override bool LoadEvent(global::Cyrotor.Unity.Event.Event notification)
	{
		if (notification is EventInteractionComplete)
		{
			// Any other kind of EventInteractionComplete skips this filter and reaches the base
			// with Droppables left unset.
			EventInteractionSucceeded eventInteractionSucceeded = notification as EventInteractionSucceeded;
			if (eventInteractionSucceeded != null)
			{
				if (eventInteractionSucceeded.Droppables == null || eventInteractionSucceeded.Droppables.Length == 0)
				{
					return false;
				}
				this.Droppables = (from iterator in eventInteractionSucceeded.Droppables
				where iterator is IDroppableWithRewardAllocation
				select iterator).ToArray<IDroppable>();
				if (this.Droppables == null || this.Droppables.Length == 0)
				{
					return false;
				}
			}
			return base.LoadEvent(notification);
		}
		return false;
	}
}
