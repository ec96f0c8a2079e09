using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

/// <summary>
/// Battle notification made from an encounter's state change: it opens the setup panel when the encounter is set up
/// and the result panel once the battle has ended (an instant encounter bypasses the battle, so it has no snapshot to
/// report); the other states give no notification. It goes with its encounter when the turn's end disposes it, as a
/// disposed encounter has no contenders left to show.
/// </summary>
public class GuiNotificationEncounter : GuiNotification
{
	public GuiNotificationEncounter()
	{
		this.Priority = GuiNotification.GuiNotificationPriority.High;
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationEncounter;
	}

	private IEncounterRepositoryService encounterRepositoryService;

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
		this.encounterRepositoryService = Services.GetService<Cyrotor.Unity.Game.IGameService>().Game.Services.GetService<IEncounterRepositoryService>();
		this.encounterRepositoryService.EncounterDisposed += this.EncounterRepository_EncounterDisposed;
		return base.LoadEvent(raisedEvent);
	}

	public override void ReleaseEvent()
	{
		if (this.encounterRepositoryService != null)
		{
			this.encounterRepositoryService.EncounterDisposed -= this.EncounterRepository_EncounterDisposed;
		}
		base.ReleaseEvent();
	}

	private void EncounterRepository_EncounterDisposed(object sender, EncounterDisposedEventArgs e)
	{
		if (e.EncounterGUID == this.Encounter.GUID)
		{
			Services.GetService<Cyrotor.Unity.Gui.IGuiNotificationService>().DestroyNotification(this);
		}
	}
}
