/*
 * Stackable notification that collects the constructible element of each EventTechnologyEnded it
 * receives. LoadEvent goes through AddEvent, so the first event and later stacked ones are handled
 * alike. Other event types are refused with false before anything is stored, and ReleaseEvent
 * empties the list.
 */
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationTechnologyEnded : GuiStackableNotification
{
	#region Privates
	private List<ConstructibleElement> constructibles = new List<ConstructibleElement>();
	#endregion


	public GuiNotificationTechnologyEnded()
		: base()
	{
		IGuiNotificationSettingsService guiNotificationSettingsService = Services.GetService<IGuiNotificationSettingsService>();
		base.autoshow = guiNotificationSettingsService.AutoPopupNotificationTechnologyEnded;

		base.GuiNotificationPanelType = typeof(NotificationPanelTechnologyEnded);
	}

	public List<ConstructibleElement> Constructibles
	{
		get
		{
			return this.constructibles;
		}
	}

	public override bool AddEvent(Cyrotor.Unity.Event.Event notification)
	{
		if (notification is EventTechnologyEnded)
		{
			EventTechnologyEnded eventTechnologyEnded = notification as EventTechnologyEnded;
			// Added before base.AddEvent runs, so the element stays listed whatever the base call
			// returns.
			constructibles.Add(eventTechnologyEnded.ConstructibleElement);
			return base.AddEvent(notification);
		}
		return false;
	}

	public override bool LoadEvent(Cyrotor.Unity.Event.Event notification)
	{
		return AddEvent(notification);
	}

	public override void ReleaseEvent()
	{
		base.ReleaseEvent();
		// Cleared so the same instance can be reused for a new stack.
		constructibles.Clear();
	}
}
