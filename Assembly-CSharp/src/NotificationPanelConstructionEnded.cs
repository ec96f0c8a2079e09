/*
 * Lists finished constructions per city. RefreshContent walks the notification's
 * ConstructibleByContext map twice: first it counts constructibles whose context key resolves to a
 * City, then it fills that many reserved ConstructionCompleteLine rows and hides any spare rows.
 * OnShow subscribes to the active empire's city collection so that any change rebuilds the list,
 * and OnHide unsubscribes. OnLoadGame must have set the player controller repository before either
 * runs.
 */
using System.Collections;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;

public class NotificationPanelConstructionEnded : NotificationPanelBase
{
	public AgeControlScrollView ContentScrollView;
	public AgeTransform ConstructionEndedTable;
	public UnityEngine.Transform ConstructionEndedPrefab;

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

		if (guiNotification != null && this.notificationItem != null)
		{
			SetHeader();

			GuiNotificationConstructionEnded guiNotificationConstructionCompleted = guiNotification as GuiNotificationConstructionEnded;

			// The first pass only counts, so ReserveChildren can size the table before any row is
			// filled. Both passes skip the same non-city or unresolved keys, which keeps the row
			// index in step with the count.
			int itemCount = 0;

			IGameService gameService = Services.GetService<IGameService>();
			IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
			IGameEntity gameEntity = null;

			foreach (var pair in guiNotificationConstructionCompleted.ConstructibleByContext)
			{
				if (gameEntityRepositoryService.TryGetValue(pair.Key, out gameEntity))
				{
					City city = gameEntity as City;
					if (city != null)
					{
						itemCount += pair.Value.Count;
					}
				}
			}

			this.ConstructionEndedTable.Height = 0;
			this.ConstructionEndedTable.ReserveChildren(itemCount, this.ConstructionEndedPrefab, "Item");
			// Reset to serve as the running row index in the second pass.
			itemCount = 0;

			foreach (var pair in guiNotificationConstructionCompleted.ConstructibleByContext)
			{
				if (gameEntityRepositoryService.TryGetValue(pair.Key, out gameEntity))
				{
					City city = gameEntity as City;
					if (city != null)
					{
						for (int index = 0; index < pair.Value.Count; index++)
						{
							AgeTransform item = this.ConstructionEndedTable.GetChildren()[itemCount];
							item.Alpha = 1;
							item.Enable = true;

							ConstructionCompleteLine content = item.GetComponent<ConstructionCompleteLine>();
							content.RefreshContent(city, pair.Value[index], base.gameObject);

							itemCount++;
						}
					}
				}
			}

			// Rows beyond the filled ones are hidden: with 5 filled rows and 7 children, rows 5
			// and 6 get alpha 0.
			for (int index = itemCount; index < this.ConstructionEndedTable.GetChildren().Count; index++)
			{
				this.ConstructionEndedTable.GetChildren()[index].Alpha = 0;
			}

			this.ConstructionEndedTable.ArrangeChildren();
			this.ContentScrollView.ResetUp();
		}
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();

		this.CursorService = Services.GetService<ICursorService>();
		this.CursorTargetService = Services.GetService<ICursorTargetService>();

		IViewService viewService = Services.GetService<IViewService>();
		this.WorldViewCameraController = viewService.CurrentView.CameraController as IWorldViewCameraController;
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();

		IGameService gameService = Services.GetService<IGameService>();
		this.playerControllerRepository = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
	}

	protected override IEnumerator OnHide(bool instant)
	{
		// Removes the handler added in OnShow. It reads the active player controller again, so it
		// reaches the same agency only if that controller hasn't changed.
		this.playerControllerRepository.ActivePlayerController.Empire.GetAgency<DepartmentOfTheInterior>().CitiesCollectionChanged -= this.NotificationPanelConstructionComplete_CitiesCollectionChanged;

		yield return base.OnHide(instant);
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);

		// Subscribed after the base OnShow, followed by one immediate refresh.
		this.playerControllerRepository.ActivePlayerController.Empire.GetAgency<DepartmentOfTheInterior>().CitiesCollectionChanged += this.NotificationPanelConstructionComplete_CitiesCollectionChanged;

		this.RefreshContent();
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
	/// Handles a row click: the button's OnActivateDataObject supplies the city, the view is
	/// centered on it, and the notification is then closed.
	/// </summary>
	private void OnSelectCB(UnityEngine.GameObject obj)
	{
		AgeControlButton button = obj.GetComponent<AgeControlButton>();
		City city = button.OnActivateDataObject as City;

		IViewService viewService = Services.GetService<IViewService>();
		if (viewService != null)
		{
			viewService.SelectAndCenter(city, true);
		}

		if (this.guiNotification != null)
		{
			this.guiNotification.Open = false;
		}
	}

	private void NotificationPanelConstructionComplete_CitiesCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
	{
		this.RefreshContent();
	}
}
