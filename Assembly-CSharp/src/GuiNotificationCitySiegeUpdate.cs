/*
 * Notification about one city under siege, opened on the game world screen and centring the view
 * on that city when clicked. Loading the siege event stores the city's GUID and subscribes to the
 * owning empire's city collection. Each change to that collection rescans the empire's cities and
 * hides the notification, closing it if open, once the city is no longer listed. ReleaseEvent
 * removes the subscription, so it must run before the notification is discarded.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;

public class GuiNotificationCitySiegeUpdate : GuiNotification
{
	public GameEntityGUID CityGuid { get; private set; }

	public GuiNotificationCitySiegeUpdate()
	{
		this.Priority = GuiNotification.GuiNotificationPriority.Low;
		base.GuiNotificationPanelType = typeof(GameWorldScreen);
		IGameService service = Services.GetService<IGameService>();
		gameEntityRepositoryService = service.Game.Services.GetService<IGameEntityRepositoryService>();
	}

	public override bool LoadEvent(global::Cyrotor.Unity.Event.Event raisedEvent)
	{
		// The type test comes first, and the state below is stored and the subscription made only
		// when base.LoadEvent also succeeds.
		if (raisedEvent is EventCitySiegeUpdate && base.LoadEvent(raisedEvent))
		{
			EventCitySiegeUpdate eventCitySiegeUpdate = raisedEvent as EventCitySiegeUpdate;
			this.CityGuid = eventCitySiegeUpdate.City.GUID;
			this.departmentOfTheInterior = eventCitySiegeUpdate.Empire.GetAgency<DepartmentOfTheInterior>();
			this.departmentOfTheInterior.CitiesCollectionChanged += this.CitiesCollectionChanged;
			return true;
		}
		return false;
	}

	public override void OnItemClick(object itemData)
	{
		IGameEntity gameEntity;
		// The city is looked up by GUID on every click, so a city gone from the repository turns
		// the click into a no-op.
		if (!this.gameEntityRepositoryService.TryGetValue(this.CityGuid, out gameEntity))
		{
			return;
		}
		if (!(gameEntity is City))
		{
			return;
		}
		IViewService service = Services.GetService<IViewService>();
		if (service != null)
		{
			service.SelectAndCenter(gameEntity as City, true);
		}
	}

	public override void ReleaseEvent()
	{
		base.ReleaseEvent();
		if (this.departmentOfTheInterior != null)
		{
			this.departmentOfTheInterior.CitiesCollectionChanged -= this.CitiesCollectionChanged;
			this.departmentOfTheInterior = null;
		}
	}

	private void CitiesCollectionChanged(object sender, global::System.ComponentModel.CollectionChangeEventArgs e)
	{
		bool cityFound = false;
		for (int i = 0; i < this.departmentOfTheInterior.Cities.Count; i++)
		{
			if (this.departmentOfTheInterior.Cities[i].GUID == this.CityGuid)
			{
				cityFound = true;
				break;
			}
		}
		// The scan runs again on every change, so the notification becomes visible again if the
		// city reappears in the list.
		base.Visible = cityFound;
		if (!base.Visible && base.Open)
		{
			base.Open = false;
		}
		base.GuiNotificationService.Refresh();
	}

	private IGameEntityRepositoryService gameEntityRepositoryService;

	private DepartmentOfTheInterior departmentOfTheInterior;
}
