/*
 * Keeps a scrollable list of notification items in step with the notification service's
 * collection. Change events are only queued when they arrive. A coroutine started on show drains
 * the queue, at most one run of same-kind changes per frame, and only while the game client state
 * allows refreshes and no delayed refresh is waiting. Adds rebuild the list and then slide the new
 * items in. Removes slide items out and schedule a rebuild after the slide animation. OnLoadGame
 * must run before OnShow, because it creates the queue and fetches the services the loop uses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor.Unity;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationListPanel : GuiPanel
{
	public AgeControlScrollView Scrollview;

	public AgeTransform NotificationTable;

	public AgeControlToggle ExpandToggle;

	public AgeModifierPosition PositionModifier;

	public Transform NotificationItemPrefab;

	/// <summary>
	/// Keeps UpdateLoop running; OnShow starts the loop, which sets it, and OnHide clears it.
	/// </summary>
	private bool doUpdate;

	/// <summary>
	/// True while a DoRefresh coroutine is waiting; it makes further DoRefresh calls return at once
	/// and pauses queue processing in UpdateLoop.
	/// </summary>
	private bool doRefresh;

	/// <summary>
	/// Gate for queue processing: on show it takes the value of CanEndTurn, and after that it
	/// follows game client state changes.
	/// </summary>
	private bool canRefresh;

	private IGuiNotificationService guiNotificationService;

	/// <summary>
	/// Panel width applied on game load; it is read from PositionModifier.StartWidth in OnLoad and
	/// rescaled by OnApplyHighDefinition.
	/// </summary>
	private float minWidth;

	/// <summary>
	/// Cached delegate to SetupEvent, created on game load and handed to RefreshChildrenIList so
	/// every item is filled the same way.
	/// </summary>
	private AgeTransform.RefreshTableItem<GuiNotification> setupEventDelegate;

	/// <summary>
	/// Collection changes waiting for UpdateLoop, in arrival order; the queue exists only between
	/// OnLoadGame and OnUnloadGame.
	/// </summary>
	private Queue<CollectionChangeEventArgs> changeQueue;

	[Service]
	private IEndTurnService EndTurnService { get; set; }

	public void Bind()
	{
	}

	/// <summary>
	/// Walks the items top to bottom and opens at most one. The walk stops at the first item
	/// already open, so an autoshow unread item is opened only if no open item sits above it.
	/// </summary>
	public void CheckAutoshow()
	{
		for (int i = 0; i < NotificationTable.GetChildren().Count; i++)
		{
			NotificationItem notificationItem = NotificationTable.GetChildren()[i].GetComponent<NotificationItem>();
			if (notificationItem.GuiNotification.Open)
			{
				break;
			}
			if (notificationItem.GuiNotification.Autoshow && notificationItem.GuiNotification.Unread)
			{
				notificationItem.GuiNotification.Open = true;
				// RequireReceiver makes Unity report an error if the item has no OnToggleEventCB
				// handler.
				notificationItem.SendMessage("OnToggleEventCB", notificationItem.Toggle.gameObject, SendMessageOptions.RequireReceiver);
				break;
			}
		}
	}

	/// <summary>
	/// Tests every item against the cursor without stopping at the first hit, so overlapping items
	/// are all dismissed; returns true if any item was hit.
	/// </summary>
	public bool HandleRightClick()
	{
		bool result = false;
		for (int i = 0; i < NotificationTable.GetChildren().Count; i++)
		{
			AgeTransform ageTransform = NotificationTable.GetChildren()[i];
			Rect screenRect = default(Rect);
			ageTransform.ComputeGlobalPosition(ref screenRect);
			if (screenRect.Contains(AgeManager.Instance.Cursor))
			{
				ageTransform.SendMessage("OnDismissItemCB", ageTransform.gameObject);
				result = true;
			}
		}
		return result;
	}

	/// <summary>
	/// Rebuilds the items from the service list: one child is reserved per notification from the
	/// prefab, each child is filled through setupEventDelegate, and the children are laid out. The
	/// table is then stretched to at least the scroll view's height; if it is 120 high after
	/// arranging and the view is 300, it becomes 300.
	/// </summary>
	public override void RefreshContent()
	{
		ExpandToggle.AgeTransform.Visible = guiNotificationService.GuiNotifications.Count > 0;
		NotificationTable.Height = 0f;
		NotificationTable.ReserveChildren(guiNotificationService.GuiNotifications.Count, NotificationItemPrefab, "Item");
		NotificationTable.RefreshChildrenIList(guiNotificationService.GuiNotifications, setupEventDelegate);
		NotificationTable.ArrangeChildren();
		if (NotificationTable.Height < Scrollview.AgeTransform.Height)
		{
			NotificationTable.Height = Scrollview.AgeTransform.Height;
		}
	}

	public void Unbind()
	{
	}

	protected void OnApplyHighDefinition(float scale)
	{
		// minWidth is multiplied in place and rounded to whole pixels, so each call scales the
		// previous result; scale 1.5 turns a width of 200 into 300, and spacing 2 into 3.
		minWidth = Mathf.Round(scale * minWidth);
		NotificationTable.VerticalSpacing = Mathf.Round(scale * 2f);
	}

	protected override IEnumerator OnHide(bool instant)
	{
		// Clearing the flag ends UpdateLoop the next time it wakes.
		doUpdate = false;
		Unbind();
		yield return base.OnHide(instant);
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		minWidth = PositionModifier.StartWidth;
		NotificationTable.VerticalSpacing = 2f * AgeUtils.CurrentUpscaleFactor();
		// Modifiers are not played automatically; OnToggleExpandCB starts them from the expand
		// toggle.
		autoPlayModifiers = false;
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		// The queue is created before subscribing, because the handler enqueues into it straight
		// away.
		changeQueue = new Queue<CollectionChangeEventArgs>();
		guiNotificationService = Services.GetService<IGuiNotificationService>();
		if (guiNotificationService != null)
		{
			guiNotificationService.GuiNotificationCollectionChange += GuiEventService_GuiEventCollectionChange;
		}
		ExpandToggle.State = false;
		AgeTransform.Width = minWidth;
		setupEventDelegate = SetupEvent;
		NotificationPanelBase.OpenedPanel = null;
		EndTurnService = Services.GetService<IEndTurnService>();
		if (EndTurnService != null)
		{
			EndTurnService.GameClientStateChange += EndTurnService_GameClientStateChange;
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		Bind();
		RefreshContent();
		canRefresh = EndTurnService.CanEndTurn();
		// Each show starts a new loop; OnHide stops it through doUpdate.
		UnityCoroutine.StartCoroutine(this, UpdateLoop(), null);
	}

	protected override void OnUnloadGame(IGame game)
	{
		if (EndTurnService != null)
		{
			EndTurnService.GameClientStateChange -= EndTurnService_GameClientStateChange;
			EndTurnService = null;
		}
		if (guiNotificationService != null)
		{
			guiNotificationService.GuiNotificationCollectionChange -= GuiEventService_GuiEventCollectionChange;
			guiNotificationService = null;
		}
		setupEventDelegate = null;
		// Items are destroyed with the game, so the next RefreshContent reserves new ones from the
		// prefab.
		NotificationTable.DestroyAllChildren();
		changeQueue = null;
		base.OnUnloadGame(game);
	}

	/// <summary>
	/// Counts down duration seconds using frame time, then rebuilds. While it waits, doRefresh both
	/// blocks a second DoRefresh and pauses UpdateLoop, so no queued change is handled against
	/// items that are still sliding out. A duration of zero or less rebuilds at once.
	/// </summary>
	private IEnumerator DoRefresh(float duration)
	{
		if (doRefresh)
		{
			yield break;
		}
		doRefresh = true;
		if (duration > 0f)
		{
			float timer = duration;
			while (timer > 0f)
			{
				timer -= Time.deltaTime;
				yield return null;
			}
		}
		RefreshContent();
		NotificationTable.ArrangeChildren();
		doRefresh = false;
		yield break;
	}

	/// <summary>
	/// Refreshes are allowed only in the four listed client states, matched by state type name;
	/// every other state blocks them until the next change.
	/// </summary>
	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		canRefresh = false;
		switch (e.GameClientStateType.Name)
		{
		case "GameClientState_DealWithGameEndingConditions":
		case "GameClientState_Turn_Main":
		case "GameClientState_Turn_Finished":
		case "GameClientState_Turn_FinishedAndLocked":
			canRefresh = true;
			break;
		}
	}

	private void GuiEventService_GuiEventCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		// Only recorded here; UpdateLoop applies the change when refreshing is allowed.
		changeQueue.Enqueue(e);
	}

	/// <summary>
	/// Plays the panel's modifiers forward or back by the toggle state. Only items that are visible
	/// and not fully transparent are animated; SetupEvent passes ExpandToggle.State to each item,
	/// so skipped items pick up the state on the next rebuild.
	/// </summary>
	private void OnToggleExpandCB(GameObject obj)
	{
		AgeControlToggle toggle = obj.GetComponent<AgeControlToggle>();
		base.AgeTransform.StartAllModifiers(toggle.State);
		for (int i = 0; i < NotificationTable.GetChildren().Count; i++)
		{
			AgeTransform ageTransform = NotificationTable.GetChildren()[i];
			if (ageTransform.Visible && !(ageTransform.Alpha <= 0f))
			{
				ageTransform.GetComponent<NotificationItem>().AnimateExpand(toggle.State);
			}
		}
	}

	/// <summary>
	/// Finds the item bound to the changed notification and slides it in on Add or out on Remove.
	/// Items with zero alpha are skipped, and Refresh or other actions do nothing here.
	/// </summary>
	private void ProcessAction(CollectionChangeEventArgs e)
	{
		switch (e.Action)
		{
		case CollectionChangeAction.Add:
		{
			for (int i = 0; i < NotificationTable.GetChildren().Count; i++)
			{
				NotificationItem notificationItem = NotificationTable.GetChildren()[i].GetComponent<NotificationItem>();
				if (notificationItem.AgeTransform.Alpha > 0f && notificationItem.GuiNotification == e.Element)
				{
					notificationItem.AnimateHorizontal(true);
					// The load sound is looked up through the GUI element named after the raised
					// event, and it plays only when that element has a non-empty sound for
					// GuiNotification.OnLoadEvent.
					if (base.GuiService.GuiPanelHelper.TryGetGuiElement(notificationItem.GuiNotification.RaisedEvent.EventName, out var guiElement))
					{
						ExtendedGuiElement extendedGuiElement = guiElement as ExtendedGuiElement;
						if (extendedGuiElement != null && extendedGuiElement.Sounds != null && extendedGuiElement.Sounds[GuiNotification.OnLoadEvent] != string.Empty)
						{
							AgeAudio.AgeAudioInterface.PlaySound(extendedGuiElement.Sounds[GuiNotification.OnLoadEvent]);
						}
					}
				}
			}
			break;
		}
		case CollectionChangeAction.Remove:
		{
			for (int j = 0; j < NotificationTable.GetChildren().Count; j++)
			{
				NotificationItem notificationItem = NotificationTable.GetChildren()[j].GetComponent<NotificationItem>();
				if (notificationItem.AgeTransform.Alpha > 0f && notificationItem.GuiNotification == e.Element)
				{
					notificationItem.AnimateHorizontal(false);
				}
			}
			break;
		}
		}
	}

	/// <summary>
	/// Per-item callback for RefreshChildrenIList. An invisible notification gets a disabled, fully
	/// transparent item, and that zero alpha also keeps it out of ProcessAction and the expand
	/// animations.
	/// </summary>
	private void SetupEvent(AgeTransform eventItem, GuiNotification guiEvent, int index)
	{
		NotificationItem notificationItem = eventItem.GetComponent<NotificationItem>();
		notificationItem.InitContent(guiEvent, base.gameObject, ExpandToggle.State);
		eventItem.Enable = guiEvent.Visible;
		if (!guiEvent.Visible)
		{
			eventItem.Alpha = 0f;
		}
	}

	/// <summary>
	/// Each pass handles the run of same-action changes at the head of the queue. With the queue
	/// Add, Add, Remove, one frame rebuilds and slides in both added items, and a later frame
	/// slides out the removed one and starts DoRefresh.
	/// </summary>
	private IEnumerator UpdateLoop()
	{
		doUpdate = true;
		while (doUpdate)
		{
			yield return null;
			// A loop stopped while it waited (the panel hidden) ends. While refreshing is blocked or a
			// delayed refresh is pending, the queue keeps growing and is processed later in order.
			if (!doUpdate || !canRefresh || doRefresh)
			{
				continue;
			}
			if (changeQueue.Count > 0)
			{
				CollectionChangeAction firstActionType = changeQueue.Peek().Action;
				// The list is rebuilt before an Add is processed so the new item already exists
				// when ProcessAction looks for it.
				if (firstActionType == CollectionChangeAction.Add || firstActionType == CollectionChangeAction.Refresh)
				{
					RefreshContent();
				}
				while (changeQueue.Count > 0 && changeQueue.Peek().Action == firstActionType)
				{
					ProcessAction(changeQueue.Peek());
					changeQueue.Dequeue();
				}
				// After removals the items are rebuilt only once the slide-out has played, using
				// the first item's horizontal modifier duration as the delay.
				if (firstActionType == CollectionChangeAction.Remove && NotificationTable.GetChildren().Count > 0)
				{
					NotificationItem firstItem = NotificationTable.GetChildren()[0].GetComponent<NotificationItem>();
					UnityCoroutine.StartCoroutine(this, DoRefresh(firstItem.HorizontalModifier.Duration), null);
				}
			}
			// Runs on every active frame, even when the queue is empty.
			CheckAutoshow();
		}
	}
}
