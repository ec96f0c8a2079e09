/*
 * Lists the army actions that apply to an army and runs the one the player clicks. OnLoadGame
 * caches every ArmyAction from the database once. OnShow reads the army, a right-click target and
 * an optional destination from its parameters, binds the army and calls RefreshContent, which
 * filters the cached actions and binds one selector per action. A click either posts a
 * go-to-and-execute order when a destination was given, or executes the action directly, and then
 * hides the panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ArmyActionModalPanel : GuiModalPanel
{
	public AgeTransform ArmyActionsTable;

	public Transform ArmyActionSelectorPrefab;

	public Army Army { get; private set; }

	/// <summary>
	/// Rebuilt from allArmyActions on every RefreshContent call.
	/// </summary>
	private List<ArmyAction> availableActions = new List<ArmyAction>();

	private AgeTransform.RefreshTableItem<ArmyAction> armyActionRefreshDelegate;

	private IPlayerControllerRepositoryService playerControllerRepositoryService;

	private IDatabase<ArmyAction> armyActionDatabase;

	private List<ArmyAction> allArmyActions;

	/// <summary>
	/// A reused buffer, cleared before each CanExecute call so that one action's failure reasons
	/// never carry over to the next.
	/// </summary>
	private List<StaticString> failures = new List<StaticString>();

	private IGameEntityWithWorldPosition rightClickTarget;

	/// <summary>
	/// Stays WorldPosition.Invalid unless a third show parameter supplies a position; its validity
	/// picks the path taken in OnArmyActionCB.
	/// </summary>
	private WorldPosition destination;

	public void Bind(Army army)
	{
		Unbind();
		Army = army;
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		availableActions.Clear();
		for (int i = 0; i < allArmyActions.Count; i++)
		{
			failures.Clear();
			// An action that cannot execute is still listed unless ArmyAction.Hidden is among its
			// failures; only that failure removes it from the table.
			if (!allArmyActions[i].CanExecute(Army, ref failures, rightClickTarget))
			{
				if (!failures.Contains(ArmyAction.Hidden))
				{
					availableActions.Add(allArmyActions[i]);
				}
			}
			else
			{
				availableActions.Add(allArmyActions[i]);
			}
		}
		// Ensures at least one child per listed action; the refresh call then binds the first
		// Count children through ArmyActionRefresh.
		ArmyActionsTable.ReserveChildren(availableActions.Count, ArmyActionSelectorPrefab, "Action");
		ArmyActionsTable.RefreshChildrenIList<ArmyAction>((IList<ArmyAction>)availableActions, armyActionRefreshDelegate, true, true);
		// Width is zeroed before ArrangeChildren and read after it, and half of it becomes a
		// negative left offset; a table 300 wide gets -150.
		ArmyActionsTable.Width = 0f;
		ArmyActionsTable.ArrangeChildren();
		ArmyActionsTable.PixelOffsetLeft = -0.5f * ArmyActionsTable.Width;
		// Children left over from an earlier, longer list are unbound rather than destroyed.
		for (int j = availableActions.Count; j < ArmyActionsTable.GetChildren().Count; j++)
		{
			ArmyActionsTable.GetChildren()[j].GetComponent<ArmyActionSelector>().Unbind();
		}
	}

	public void Unbind()
	{
		if (Army != null)
		{
			Army = null;
			// Selectors are released only when an army was bound.
			for (int i = 0; i < ArmyActionsTable.GetChildren().Count; i++)
			{
				ArmyActionsTable.GetChildren()[i].GetComponent<ArmyActionSelector>().Unbind();
			}
		}
	}

	protected override IEnumerator OnHide(bool instant)
	{
		Unbind();
		yield return base.OnHide(instant);
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		armyActionRefreshDelegate = ArmyActionRefresh;
		playerControllerRepositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
		armyActionDatabase = Databases.GetDatabase<ArmyAction>();
		allArmyActions = new List<ArmyAction>(armyActionDatabase.GetValues());
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// OnShow reads parameters[0] and parameters[1] without checking the length, so it needs at
		// least two parameters.
		rightClickTarget = (parameters[1] as IGameEntityWithWorldPosition);
		destination = WorldPosition.Invalid;
		if (parameters.Length >= 3)
		{
			destination = (WorldPosition)parameters[2];
		}
		// Bind calls Unbind first, so the selectors of any previous army are released before the
		// new one is set.
		Bind(parameters[0] as Army);
		RefreshContent();
	}

	protected override void OnUnloadGame(IGame game)
	{
		playerControllerRepositoryService = null;
		armyActionRefreshDelegate = null;
		ArmyActionsTable.DestroyAllChildren();
		base.OnUnloadGame(game);
	}

	private void OnArmyActionCB(GameObject obj)
	{
		// Finds the selector whose button is the clicked object; the first match is acted on and
		// the loop stops.
		for (int i = 0; i < ArmyActionsTable.GetChildren().Count; i++)
		{
			ArmyActionSelector armyActionSelector = ArmyActionsTable.GetChildren()[i].GetComponent<ArmyActionSelector>();
			if (armyActionSelector.ActionButton == obj.GetComponent<AgeControlButton>())
			{
				if (destination.IsValid)
				{
					// GameEntityGUID.Zero is sent when there is no right-click target.
					GameEntityGUID targetGUID = GameEntityGUID.Zero;
					if (rightClickTarget != null)
					{
						targetGUID = rightClickTarget.GUID;
					}
					OrderGoToAndExecute order = new OrderGoToAndExecute(Army.Empire.Index, Army.GUID, armyActionSelector.ArmyAction.Name, destination, targetGUID);
					Army.Empire.PlayerControllers.Client.PostOrder(order);
				}
				else
				{
					armyActionSelector.ArmyAction.Execute(Army, Army.Empire.PlayerControllers.Client, rightClickTarget);
				}
				break;
			}
		}
		// Hide runs whether or not a selector matched, and OnHide then unbinds the army.
		Hide();
	}

	private void OnCancelCB(GameObject obj)
	{
		Hide();
	}

	private void ArmyActionRefresh(AgeTransform tableitem, ArmyAction armyAction, int index)
	{
		ArmyActionSelector armyActionSelector = tableitem.GetComponent<ArmyActionSelector>();
		armyActionSelector.Bind(Army, armyAction, base.gameObject, index, rightClickTarget);
	}
}
