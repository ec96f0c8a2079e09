/*
 * Season-change notification. LoadEvent accepts only EventSeasonChange events that carry a season
 * and are not the season initialization. It keeps that season for GetGuiElementName, which appends
 * the season name to the event name, and ReleaseEvent drops it.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationSeasonChange : GuiNotification
{
	public GuiNotificationSeasonChange()
		: base()
	{
		base.GuiNotificationPanelType = typeof(NotificationPanelSeasonChange);
		IGuiNotificationSettingsService guiNotificationSettingsService = Services.GetService<IGuiNotificationSettingsService>();
		base.autoshow = guiNotificationSettingsService.AutoPopupNotificationSeasonChange;
	}

	#region AutomaticProperties
	public Season Season { get; protected set; }
	#endregion


	public override string GetGuiElementName()
	{
		return base.RaisedEvent.EventName + this.Season.SeasonDefinition.SeasonName;
	}

	public override bool LoadEvent(Cyrotor.Unity.Event.Event notification)
	{
		if (notification is EventSeasonChange)
		{
			EventSeasonChange eventSeasonChange = notification as EventSeasonChange;
			// Any other event is refused with false before the base class sees it.
			if (eventSeasonChange.Season != null && !eventSeasonChange.IsSeasonInitialization)
			{
				this.Season = eventSeasonChange.Season;
				return base.LoadEvent(notification);
			}
		}
		return false;
	}

	public override void ReleaseEvent()
	{
		base.ReleaseEvent();
		this.Season = null;
	}
}
