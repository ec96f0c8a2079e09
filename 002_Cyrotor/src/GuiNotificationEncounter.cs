using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

/// <summary>
/// Battle notification made from an encounter's state change: it opens the setup panel when the encounter is set up
/// and the result panel once the battle has ended (an instant encounter bypasses the battle, so it has no snapshot to
/// report); the other states give no notification.
/// </summary>
public class GuiNotificationEncounter : GuiNotification
{
	public GuiNotificationEncounter()
	{
		this.Priority = GuiNotification.GuiNotificationPriority.High;
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationEncounter;
	}

	public Encounter Encounter { get; private set; }

	public override bool LoadEvent(Cyrotor.Unity.Event.Event raisedEvent)
	{
		EventEncounterStateChange eventEncounterStateChange = raisedEvent as EventEncounterStateChange;
		if (eventEncounterStateChange == null || eventEncounterStateChange.EventArgs == null || eventEncounterStateChange.EventArgs.Encounter == null)
		{
			return false;
		}
		switch (eventEncounterStateChange.EventArgs.EncounterState)
		{
		case EncounterState.Setup:
			base.GuiNotificationPanelType = typeof(NotificationPanelEncounterSetup);
			break;
		case EncounterState.BattleHasEnded when !eventEncounterStateChange.EventArgs.Encounter.OrderCreateEncounter.Instant:
			base.GuiNotificationPanelType = typeof(NotificationPanelEncounterEnded);
			break;
		default:
			return false;
		}
		this.Encounter = eventEncounterStateChange.EventArgs.Encounter;
		return base.LoadEvent(raisedEvent);
	}
}
