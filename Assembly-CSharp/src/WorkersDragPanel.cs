/*
 * Carries workers from one job type to another by drag. InitDrag records the city, the source type
 * and the count. StartDrag shows the panel, and OnShow starts a coroutine that keeps it at the
 * cursor each frame. ValidateDrag posts a population move order, or cancels if the count is not
 * positive or the city has fewer workers of the source type. Hiding clears the drag flags, which
 * also ends the follow loop.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class WorkersDragPanel : GuiPanel
{
	public AgePrimitiveLabel WorkersNumber;

	public Vector2 CursorOffset;

	public bool DragInProgress;

	public bool DragMoved;

	public StaticString StartingWorkerType;

	public int NumberOfWorkers;

	private bool updateDragPosition;

	private Vector2 cursor;

	private IPlayerControllerRepositoryService playerRepositoryService;

	public City City
	{
		get;
		private set;
	}

	public void InitDrag(City city, StaticString workerType, int numberOfWorkers)
	{
		this.DragInProgress = true;
		this.DragMoved = false;
		this.City = city;
		this.StartingWorkerType = workerType;
		this.NumberOfWorkers = numberOfWorkers;
		this.WorkersNumber.Text = this.NumberOfWorkers.ToString();
	}

	public void StartDrag()
	{
		this.DragMoved = true;
		base.Show(new object[0]);
	}

	public void ValidateDrag(AgeTransform lockedTable, StaticString destinationWorkerType, EventHandler<TicketRaisedEventArgs> handler)
	{
		if (this.NumberOfWorkers <= 0)
		{
			this.CancelDrag();
			return;
		}
		// The source worker type is used as a property name, so this reads how many workers of
		// that type the city has.
		float propertyValue = this.City.GetPropertyValue(this.StartingWorkerType);
		if (propertyValue < this.NumberOfWorkers)
		{
			this.CancelDrag();
			return;
		}
		// The table is disabled before the order is posted.
		lockedTable.Enable = false;
		Ticket ticket;
		OrderMovePopulation order = new OrderMovePopulation(this.City.Empire.Index, this.City.GUID, this.StartingWorkerType, destinationWorkerType, this.NumberOfWorkers);
		this.playerRepositoryService.ActivePlayerController.PostOrder(order, out ticket, handler);
		this.Hide(false);
	}

	public void CancelDrag()
	{
		this.Hide(false);
	}

	protected override IEnumerator OnHide(bool instant)
	{
		// Clearing this flag makes the UpdateDragPosition loop exit on its next frame.
		this.updateDragPosition = false;
		this.DragInProgress = false;
		this.DragMoved = false;
		this.City = null;
		yield return base.OnHide(instant);
		yield break;
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		yield break;
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		IGameService gameService = Services.GetService<IGameService>();
		this.playerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.updateDragPosition = true;
		Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, this.UpdateDragPosition());
		yield break;
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.City = null;
		this.playerRepositoryService = null;
		base.OnUnloadGame(game);
	}

	private IEnumerator UpdateDragPosition()
	{
		while (this.updateDragPosition)
		{
			this.cursor = Input.mousePosition;
			// Input.mousePosition counts Y from the bottom, so it is flipped; e.g. a height of
			// 1080 and a mouse Y of 100 give 980.
			this.cursor.y = Screen.height - this.cursor.y;
			base.AgeTransform.X = this.cursor.x + this.CursorOffset.x;
			base.AgeTransform.Y = this.cursor.y + this.CursorOffset.y;
			yield return null;
		}
		yield break;
	}
}
