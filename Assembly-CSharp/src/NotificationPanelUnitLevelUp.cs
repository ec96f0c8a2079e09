/*
 * Notification panel that lists the units which gained a level and lets the player jump to one of
 * them. Services are fetched in OnLoad, while the unit list, the row delegate and the entity
 * repository are set up in OnLoadGame. On show, the notification's GUIDs are resolved to units and
 * drawn as table rows. Clicking a row selects and centres the army or city that holds the unit,
 * then hides the panel. On hide, every row is cleared.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;

public class NotificationPanelUnitLevelUp : NotificationPanelBase
{
	public AgeControlScrollView ContentScrollView;

	public AgeTransform UnitLevelUpTable;

	public Transform UnitLevelUpLinePrefab;

	private AgeTransform.RefreshTableItem<Unit> refreshUnitLevelUpDelegate;

	private List<Unit> unitList;
	[ServiceAttribute]
	private IGameEntityRepositoryService GameEntityRepositoryService
	{
		get;
		set;
	}

	[ServiceAttribute]
	private Cyrotor.Unity.View.ICursorService CursorService
	{
		get;
		set;
	}

	[ServiceAttribute]
	private Cyrotor.Unity.View.ICursorTargetService CursorTargetService
	{
		get;
		set;
	}

	[ServiceAttribute]
	private IWorldViewCameraController WorldViewCameraController
	{
		get;
		set;
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		if (this.guiNotification != null && this.notificationItem != null)
		{
			this.SetHeader();
			GuiNotificationUnitLevelUp guiNotificationUnitLevelUp = this.guiNotification as GuiNotificationUnitLevelUp;
			this.unitList.Clear();
			// GUIDs that no longer resolve, or that resolve to something other than a Unit, are
			// skipped, so the list can be shorter than the notification.
			for (int i = 0; i < guiNotificationUnitLevelUp.UnitLevelUp.Count; i++)
			{
				IGameEntity gameEntity;
				if (this.GameEntityRepositoryService.TryGetValue<IGameEntity>(guiNotificationUnitLevelUp.UnitLevelUp[i], out gameEntity) && gameEntity is Unit)
				{
					this.unitList.Add(gameEntity as Unit);
				}
			}
			// Height is reset before the rows are filled, so ArrangeChildren measures the new list
			// rather than the previous one.
			this.UnitLevelUpTable.Height = 0f;
			this.UnitLevelUpTable.ReserveChildren(this.unitList.Count, this.UnitLevelUpLinePrefab, "Item");
			this.UnitLevelUpTable.RefreshChildrenIList<Unit>(this.unitList, this.refreshUnitLevelUpDelegate, true, false);
			this.UnitLevelUpTable.ArrangeChildren();
			// Scrolls back to the top for each new notification.
			this.ContentScrollView.ResetUp();
		}
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.CursorService = Services.GetService<Cyrotor.Unity.View.ICursorService>();
		this.CursorTargetService = Services.GetService<Cyrotor.Unity.View.ICursorTargetService>();
		Cyrotor.Unity.View.IViewService viewService = Services.GetService<Cyrotor.Unity.View.IViewService>();
		this.WorldViewCameraController = (viewService.CurrentView.CameraController as IWorldViewCameraController);
		yield break;
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.refreshUnitLevelUpDelegate = new AgeTransform.RefreshTableItem<Unit>(this.RefreshUnitLevelUp);
		this.unitList = new List<Unit>();
		IGameService gameService = Services.GetService<IGameService>();
		this.GameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
		yield break;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		// Every pooled row is cleared, including rows beyond the current count.
		for (int i = 0; i < this.UnitLevelUpTable.GetChildren().Count; i++)
		{
			this.UnitLevelUpTable.GetChildren()[i].GetComponent<UnitLevelUpLine>().Clear();
		}
		this.unitList.Clear();
		yield return base.OnHide(instant);
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.RefreshContent();
		yield break;
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.GameEntityRepositoryService = null;
		this.unitList = null;
		this.refreshUnitLevelUpDelegate = null;
		base.OnUnloadGame(game);
	}

	protected override void OnUnload()
	{
		this.WorldViewCameraController = null;
		this.CursorTargetService = null;
		this.CursorService = null;
		base.OnUnload();
	}

	private void OnUnitLevelUpClickCB(GameObject obj)
	{
		int value = 0;
		// The row's activation data is parsed as an int and turned into a GUID. If parsing fails,
		// the value stays 0.
		int.TryParse(obj.GetComponent<AgeControlButton>().OnActivateData, out value);
		GameEntityGUID guid = new GameEntityGUID((ulong)((long)value));
		IGameEntity gameEntity;
		if (this.GameEntityRepositoryService.TryGetValue<IGameEntity>(guid, out gameEntity) && gameEntity is Unit)
		{
			Unit unit = gameEntity as Unit;
			// Only units held by an army or a city lead to a selection. The panel hides in every
			// case.
			if (unit.Garrison is Army)
			{
				Army army = unit.Garrison as Army;
				IViewService service = Services.GetService<IViewService>();
				if (service != null)
				{
					service.SelectAndCenter(army, true);
				}
			}
			else if (unit.Garrison is City)
			{
				City city = unit.Garrison as City;
				IViewService service = Services.GetService<IViewService>();
				if (service != null)
				{
					service.SelectAndCenter(city, true);
				}
			}
		}
		this.Hide(false);
	}

	private void RefreshUnitLevelUp(AgeTransform tableitem, Unit unit, int index)
	{
		UnitLevelUpLine levelUpLine = tableitem.GetComponent<UnitLevelUpLine>();
		// Passes this panel's game object to the row along with the unit.
		levelUpLine.RefreshContent(unit, base.gameObject);
	}
}
