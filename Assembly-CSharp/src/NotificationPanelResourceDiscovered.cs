/*
 * Lists each resource a notification reports, one row per resource, grouped by the city it was
 * found near. The rows are filled from the notification's ResourcesByContext, which is keyed by
 * city GUID, in the order of the empire's city list. While the panel is shown, it listens for
 * changes to the active player's cities and rebuilds the list. Clicking a row centers the view on
 * that row's city and closes the notification. OnShow and OnHide both need the player controller
 * repository, which is set in OnLoadGame.
 */
using System.Collections;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;

public class NotificationPanelResourceDiscovered : NotificationPanelBase
{
	public AgeControlScrollView ContentScrollView;
	public AgeTransform ResourceDiscoveredTable;
	public Transform ResourceDiscoveredPrefab;
	private IPlayerControllerRepositoryService playerControllerRepository;

	[Service]
	private ICursorService CursorService { get; set; }

	[Service]
	private ICursorTargetService CursorTargetService { get; set; }

	[Service]
	private IWorldViewCameraController WorldViewCameraController { get; set; }

	public override void RefreshContent()
	{
		base.RefreshContent();
		if (this.guiNotification != null && this.notificationItem != null)
		{
			base.SetHeader();
			GuiNotificationResourceDiscovered guiNotificationResourceDiscovered = this.guiNotification as GuiNotificationResourceDiscovered;
			// The first pass counts every resource across all cities, so that all rows can be
			// reserved at once. Cities with no entry in the dictionary add nothing.
			int rowCount = 0;
			IGameService service = global::Cyrotor.Unity.Framework.Services.GetService<IGameService>();
			// The cities come from the empire named in the raised event. The change subscription
			// in OnShow is on the active player's empire.
			System.Collections.ObjectModel.ReadOnlyCollection<City> cities = (guiNotificationResourceDiscovered.RaisedEvent as EventResourceDiscovered).Empire.GetAgency<DepartmentOfTheInterior>().Cities;
			for (int i = 0; i < cities.Count; i++)
			{
				if (guiNotificationResourceDiscovered.ResourcesByContext.ContainsKey(cities[i].GUID))
				{
					rowCount += guiNotificationResourceDiscovered.ResourcesByContext[cities[i].GUID].Count;
				}
			}

			this.ResourceDiscoveredTable.Height = 0f;
			this.ResourceDiscoveredTable.ReserveChildren(rowCount, this.ResourceDiscoveredPrefab, "Item");
			// The second pass resets the counter and uses it as the running row index. For
			// example, city A with two resources, B with none and C with one fills rows 0 and 1
			// for A and row 2 for C.
			rowCount = 0;
			for (int j = 0; j < cities.Count; j++)
			{
				City city = cities[j];
				if (guiNotificationResourceDiscovered.ResourcesByContext.ContainsKey(city.GUID))
				{
					for (int k = 0; k < guiNotificationResourceDiscovered.ResourcesByContext[city.GUID].Count; k++)
					{
						AgeTransform ageTransform = this.ResourceDiscoveredTable.GetChildren()[rowCount];
						ageTransform.Alpha = 1f;
						// Rows are made visible and enabled here, because an earlier refresh may
						// have hidden them.
						ageTransform.Enable = true;
						ResourceDiscoveredLine resourceDiscoveredLine = ageTransform.GetComponent<ResourceDiscoveredLine>();
						resourceDiscoveredLine.RefreshContent(city, guiNotificationResourceDiscovered.ResourcesByContext[city.GUID][k], base.gameObject);
						rowCount++;
					}
				}
			}

			// Rows left over from a longer list are hidden by setting their alpha to zero and disabled.
			for (int l = rowCount; l < this.ResourceDiscoveredTable.GetChildren().Count; l++)
			{
				this.ResourceDiscoveredTable.GetChildren()[l].Alpha = 0f;
				this.ResourceDiscoveredTable.GetChildren()[l].Enable = false;
			}

			this.ResourceDiscoveredTable.ArrangeChildren();
			this.ContentScrollView.ResetUp();
		}
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.CursorService = global::Cyrotor.Unity.Framework.Services.GetService<ICursorService>();
		this.CursorTargetService = global::Cyrotor.Unity.Framework.Services.GetService<ICursorTargetService>();
		IViewService viewService = global::Cyrotor.Unity.Framework.Services.GetService<IViewService>();
		this.WorldViewCameraController = (viewService.CurrentView.CameraController as IWorldViewCameraController);
		yield break;
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		IGameService gameService = global::Cyrotor.Unity.Framework.Services.GetService<IGameService>();
		this.playerControllerRepository = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
		yield break;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		// Detaches the handler that OnShow attached to the same agency, so a hidden panel does not
		// rebuild itself.
		this.playerControllerRepository.ActivePlayerController.Empire.GetAgency<DepartmentOfTheInterior>().CitiesCollectionChanged -= this.NotificationPanelConstructionComplete_CitiesCollectionChanged;
		yield return base.OnHide(instant);
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// Subscribes before the first refresh, so a city change after this point is not missed.
		this.playerControllerRepository.ActivePlayerController.Empire.GetAgency<DepartmentOfTheInterior>().CitiesCollectionChanged += this.NotificationPanelConstructionComplete_CitiesCollectionChanged;
		this.RefreshContent();
		yield break;
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.playerControllerRepository = null;
		base.OnUnloadGame(game);
	}

	protected override void OnUnload()
	{
		this.WorldViewCameraController = null;
		this.CursorTargetService = null;
		this.CursorService = null;
		base.OnUnload();
	}

	/// <summary>
	/// The row button carries its City as data. The view selects and centers on that city, then the
	/// notification is marked closed.
	/// </summary>
	private void OnSelectCB(GameObject obj)
	{
		AgeControlButton button = obj.GetComponent<AgeControlButton>();
		City city = button.OnActivateDataObject as City;
		IViewService viewService = global::Cyrotor.Unity.Framework.Services.GetService<IViewService>();
		if (viewService != null)
		{
			viewService.SelectAndCenter(city, true);
		}

		if (this.guiNotification != null)
		{
			this.guiNotification.Open = false;
		}
	}

	private void NotificationPanelConstructionComplete_CitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		this.RefreshContent();
	}
}
