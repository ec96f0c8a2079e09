/*
 * Shows a floating copy of a construction queue item while the player drags it to a new place in a
 * city's queue. Arm loads the panel if needed and copies the picked item's text, image and gauge
 * into a private clone. Moving shows the panel centred on the cursor. ValidateDrag posts a move
 * order when the rank has changed, then hides the panel. Bind subscribes to the city's queue so
 * that any change to it cancels a drag, and Unbind removes that subscription. DragStatus goes from
 * NONE to ARMED to MOVED, and CancelDrag sets it back to NONE.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using System;
using System.Collections;
using UnityEngine;

public class QueueDragPanel : GuiPanel
{
	public QueueDragStatus DragStatus
	{
		get;
		private set;
	}

	public City City
	{
		get;
		private set;
	}

	public ConstructionQueue ConstructionQueue
	{
		get;
		private set;
	}

	public Transform QueueItemPrefab;

	private QueueGuiItem queueItem;

	private QueueGuiItem referenceQueueItem;

	private bool armLoaded;

	public float MarginInQueue = 2f;

	public void Arm(QueueGuiItem item)
	{
		// queueItem exists only after OnLoad has created it, so the panel is loaded on first use.
		if (!this.armLoaded)
		{
			this.Load();
		}
		this.DragStatus = QueueDragStatus.ARMED;
		this.queueItem.ItemName.Text = item.ItemName.Text;
		this.queueItem.ItemImage.Image = item.ItemImage.Image;
		this.queueItem.TurnValue.Text = item.TurnValue.Text;
		this.queueItem.ConstructionGauge.PercentLeft = item.ConstructionGauge.PercentLeft;
		this.queueItem.ConstructionGauge.PercentRight = item.ConstructionGauge.PercentRight;
		// Cancel and buyout are hidden so the dragged copy shows no actions.
		this.queueItem.CancelButton.AgeTransform.Visible = false;
		this.queueItem.BuyoutButton.AgeTransform.Visible = false;
		this.referenceQueueItem = item;
	}

	public void Bind(City city)
	{
		this.City = city;
		DepartmentOfIndustry agency = city.Empire.GetAgency<DepartmentOfIndustry>();
		this.ConstructionQueue = agency.GetConstructionQueue(this.City);
		if (this.ConstructionQueue != null)
		{
			this.ConstructionQueue.CollectionChanged += this.ConstructionQueue_CollectionChanged;
		}
		this.CancelDrag();
	}

	public void CancelDrag()
	{
		base.Hide(false);
		this.DragStatus = QueueDragStatus.NONE;
		this.referenceQueueItem = null;
	}

	public void Moving()
	{
		base.Show(new object[0]);
		base.AgeTransform.Enable = false;
		// Centres the panel on the cursor: with the cursor at x 300 and a width of 100, X becomes
		// 250.
		base.AgeTransform.X = AgeManager.Instance.Cursor.x - 0.5f * base.AgeTransform.Width;
		base.AgeTransform.Y = AgeManager.Instance.Cursor.y - 0.5f * base.AgeTransform.Height;
		this.DragStatus = QueueDragStatus.MOVED;
		if (this.referenceQueueItem != null)
		{
			// Tells the original item to reset its interaction state. No error is raised if the
			// item has no handler for it.
			this.referenceQueueItem.SendMessage("OnResetInteraction", SendMessageOptions.DontRequireReceiver);
		}
	}

	public void Unbind()
	{
		if (this.City != null)
		{
			this.City = null;
		}
		if (this.ConstructionQueue != null)
		{
			this.ConstructionQueue.CollectionChanged -= this.ConstructionQueue_CollectionChanged;
			this.ConstructionQueue = null;
		}
	}

	public void ValidateDrag(AgeTransform lockedTable, int newRank, EventHandler<TicketRaisedEventArgs> orderResponse)
	{
		// referenceQueueItem is set only by Arm, so Arm must come first. When the rank is
		// unchanged, no order is posted and the drag is simply cancelled.
		if (newRank != this.referenceQueueItem.Rank)
		{
			// Disables the locked table when a move order is about to be posted.
			lockedTable.Enable = false;
			IGameService service = Services.GetService<IGameService>();
			IPlayerControllerRepositoryService playerControllerRepositoryService = service.Game.Services.GetService<IPlayerControllerRepositoryService>();
			if (playerControllerRepositoryService != null)
			{
				OrderMoveConstruction order = new OrderMoveConstruction(this.City.Empire.Index, this.City.GUID, this.referenceQueueItem.ConstructionGUID, newRank);
				Ticket ticket;
				// The caller's orderResponse handler receives the outcome of the order.
				playerControllerRepositoryService.ActivePlayerController.PostOrder(order, out ticket, orderResponse);
			}
		}
		this.CancelDrag();
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.armLoaded = true;
		base.AgeTransform.NoOverroll = true;
		base.AgeTransform.CoversMouse = false;

		Transform newItem = (UnityEngine.Object.Instantiate(this.QueueItemPrefab) as Transform);
		newItem.name = "1DragItem";
		newItem.parent = base.AgeTransform.transform;
		AgeTransform item = newItem.GetComponent<AgeTransform>();
		item.Init();
		this.queueItem = newItem.GetComponent<QueueGuiItem>();
		// The panel is the item size plus a margin on each side. An item of 200 by 40 with a
		// margin of 2 gives a panel of 204 by 44, with the item placed at (2, 2).
		base.AgeTransform.Width = item.Width + 2f * this.MarginInQueue;
		base.AgeTransform.Height = item.Height + 2f * this.MarginInQueue;
		item.X = this.MarginInQueue;
		item.Y = this.MarginInQueue;
		base.AgeTransform.Z = 0.99f;
		this.CancelDrag();
	}

	protected override void OnUnload()
	{

		// After the clone is destroyed, armLoaded is false, so the next Arm loads the panel again.
		UnityEngine.Object.DestroyObject(this.queueItem.gameObject);
		this.armLoaded = false;
		base.OnUnload();
	}

	protected override void OnUnloadGame(IGame game)
	{
		// Drops the queue subscription and the city reference from the unloaded game.
		this.Unbind();
		base.OnUnloadGame(game);
	}

	private void ConstructionQueue_CollectionChanged(object sender, global::System.ComponentModel.CollectionChangeEventArgs args)
	{
		// Any change to the queue can shift ranks, so a drag in progress is abandoned.
		this.CancelDrag();
	}
}
