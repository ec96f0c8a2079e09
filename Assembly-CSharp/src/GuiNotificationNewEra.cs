/*
 * Low-priority notification for a new era that opens the new era panel. The era definition is
 * copied from the event only after base.LoadEvent accepts the event, so it stays unset when
 * loading fails.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationNewEra : GuiNotification
{
	public GuiNotificationNewEra()
	{
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationNewEra;
		base.GuiNotificationPanelType = typeof(NotificationPanelNewEra);
		this.Priority = GuiNotification.GuiNotificationPriority.Low;
	}

	public TechnologyEraDefinition TechnologyEraDefinition { get; private set; }

	public override bool LoadEvent(Event raisedEvent)
	{
		if (raisedEvent is EventNewEra && base.LoadEvent(raisedEvent))
		{
			EventNewEra eventNewEra = raisedEvent as EventNewEra;
			this.TechnologyEraDefinition = eventNewEra.TechnologyEraDefinition;
			return true;
		}
		return false;
	}
}
