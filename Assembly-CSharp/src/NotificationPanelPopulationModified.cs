/*
 * Lists the cities whose population changed, with one row per city showing old and new values.
 * RefreshContent rebuilds the rows from the notification's per-city evolution map. OnShow
 * subscribes to the active empire's city collection changes so the list is rebuilt while the panel
 * is open, and OnHide removes that handler. The city list and player repository are created in
 * OnLoadGame, so RefreshContent relies on a game being loaded. Selecting a row centres the view on
 * its city and closes the notification.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;

public class NotificationPanelPopulationModified : NotificationPanelBase
{
	public AgeControlScrollView ContentScrollView;

	public AgeTransform PopulationModifiedTable;

	public Transform PopulationModifiedPrefab;

	private IPlayerControllerRepositoryService playerControllerRepository;

	/// <summary>
	/// Reused between refreshes; it is null outside a loaded game.
	/// </summary>
	private List<City> validCities;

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
			GuiNotificationPopulationModified guiNotificationPopulationModified = this.guiNotification as GuiNotificationPopulationModified;
			// Cleared first so a refresh triggered by a city change does not add rows twice.
			this.validCities.Clear();
			IGameService service = Services.GetService<IGameService>();
			IGameEntityRepositoryService gameEntityRepositoryService = service.Game.Services.GetService<IGameEntityRepositoryService>();
			IGameEntity gameEntity = null;
			foreach (KeyValuePair<GameEntityGUID, GuiNotificationPopulationModified.PopulationEvolution> keyValuePair in guiNotificationPopulationModified.EvolutionByContext)
			{
				// Entries whose GUID no longer resolves, or that are not cities, are skipped.
				if (gameEntityRepositoryService.TryGetValue(keyValuePair.Key, out gameEntity))
				{
					City city = gameEntity as City;
					// Entries with no net change are dropped; for example, old 5 and new 5 gets no
					// row.
					if (city != null && keyValuePair.Value.NewValue != keyValuePair.Value.OldValue)
					{
						this.validCities.Add(city);
					}
				}
			}
			// The height is reset so that ArrangeChildren below can recompute it from the visible
			// rows only.
			this.PopulationModifiedTable.Height = 0f;
			// This makes sure there are at least as many children from the prefab as there are
			// valid cities; existing children are reused.
			this.PopulationModifiedTable.ReserveChildren(this.validCities.Count, this.PopulationModifiedPrefab, "Item");
			for (int i = 0; i < this.validCities.Count; i++)
			{
				AgeTransform ageTransform = this.PopulationModifiedTable.GetChildren()[i] as AgeTransform;
				PopulationModifiedLine populationModifiedLine = ageTransform.GetComponent<PopulationModifiedLine>();
				// Old and new values are read again from the map by the city's GUID, and the
				// panel's game object is passed to the row.
				populationModifiedLine.RefreshContent(this.validCities[i], guiNotificationPopulationModified.EvolutionByContext[this.validCities[i].GUID].OldValue, guiNotificationPopulationModified.EvolutionByContext[this.validCities[i].GUID].NewValue, base.gameObject);
			}
			// Leftover rows from an earlier, longer list are hidden. With 5 children and 3 cities,
			// children 3 and 4 get alpha 0.
			for (int j = this.validCities.Count; j < this.PopulationModifiedTable.GetChildren().Count; j++)
			{
				this.PopulationModifiedTable.GetChildren()[j].Alpha = 0f;
			}
			this.PopulationModifiedTable.ArrangeChildren();
			// Scrolls back to the top after the rebuild.
			this.ContentScrollView.ResetUp();
		}
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.CursorService = Services.GetService<ICursorService>();
		this.CursorTargetService = Services.GetService<ICursorTargetService>();
		IViewService viewService = Services.GetService<IViewService>();
		// The result is null if the current view's camera controller is not a world view
		// controller.
		this.WorldViewCameraController = (viewService.CurrentView.CameraController as IWorldViewCameraController);
		yield break;
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		IGameService gameService = Services.GetService<IGameService>();
		this.playerControllerRepository = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
		this.validCities = new List<City>();
		yield break;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		// Removes the same handler that OnShow added; leaving it attached would keep refreshing a
		// hidden panel.
		this.playerControllerRepository.ActivePlayerController.Empire.GetAgency<DepartmentOfTheInterior>().CitiesCollectionChanged -= this.NotificationPanelConstructionComplete_CitiesCollectionChanged;
		yield return base.OnHide(instant);
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// The handler is attached before the first refresh, so a change in cities at any later
		// point rebuilds the rows.
		this.playerControllerRepository.ActivePlayerController.Empire.GetAgency<DepartmentOfTheInterior>().CitiesCollectionChanged += this.NotificationPanelConstructionComplete_CitiesCollectionChanged;
		this.RefreshContent();
		yield break;
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.playerControllerRepository = null;
		this.validCities = null;
		base.OnUnloadGame(game);
	}

	protected override void OnUnload()
	{
		this.WorldViewCameraController = null;
		this.CursorTargetService = null;
		this.CursorService = null;
		base.OnUnload();
	}

	private void OnSelectCB(GameObject obj)
	{
		AgeControlButton button = obj.GetComponent<AgeControlButton>();
		// The button's data object is expected to be the row's city.
		City city = button.OnActivateDataObject as City;
		IViewService service = Services.GetService<IViewService>();
		if (service != null)
		{
			service.SelectAndCenter(city, true);
		}
		if (this.guiNotification != null)
		{
			// Closing goes through the notification's Open flag rather than hiding the panel
			// directly.
			this.guiNotification.Open = false;
		}
	}

	/// <summary>
	/// Runs on any change to the active empire's city collection and rebuilds the whole list.
	/// </summary>
	private void NotificationPanelConstructionComplete_CitiesCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
	{
		this.RefreshContent();
	}
}
