/*
 * Lets the player right-drag units selected in a garrison onto an adjacent tile, either merging
 * them into a friendly army there or founding a new army. ChangeSelection caches the selected
 * units' GUIDs, their total slot count and their lowest movement points, then builds a pathfinding
 * context and a map of friendly armies on the six neighbouring tiles. While the button is pressed
 * or dragged, each new highlighted tile is re-tested with IsTransferable, which shows or hides an
 * arrow cursor at the garrison and a destination marker on the tile. On release, a transfer order
 * is posted or a warning is shown, and then both markers are hidden. Subclasses supply the
 * garrison and its position.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.View;
using System.Collections.Generic;
using UnityEngine;

public abstract class GarrisonWorldCursor : WorldCursor
{
	/// <summary>
	/// Keyed by neighbouring tile and holding only armies of the garrison's own empire. A tile
	/// found here means joining an existing army; a tile not found means a new army would be
	/// formed.
	/// </summary>
	protected Dictionary<WorldPosition, IGarrison> garrisonByWorldPosition = new Dictionary<WorldPosition, IGarrison>();

	private PathfindingContext pathfindingContext;

	private GameObject transferTarget;

	/// <summary>
	/// The last highlighted tile that was evaluated, so press and drag skip work while the pointer
	/// stays on one tile. Release sets it to WorldPosition.Invalid so the next press evaluates
	/// again.
	/// </summary>
	private WorldPosition lastPosition;

	/// <summary>
	/// The lowest Movement value among the selected units. It starts at float.MaxValue. For
	/// movements 3, 0 and 2 it becomes 0, and IsTransferable then rejects every tile.
	/// </summary>
	private float minimalMovementPoints;

	public abstract IGarrison Garrison
	{
		get;
	}

	public Unit[] SelectedUnits
	{
		get;
		private set;
	}

	private GameEntityGUID[] TransferedUnitGuids
	{
		get;
		set;
	}

	private GameObject Cursor
	{
		get;
		set;
	}

	/// <summary>
	/// The sum of UnitSlotCount over the selected units, checked against a target army's free
	/// slots.
	/// </summary>
	private int NewUnitSlotCount
	{
		get;
		set;
	}

	protected abstract WorldPosition GarrisonPosition
	{
		get;
	}

	[Ancillary]
	protected IGameEntityRepositoryService GameEntityRepositoryService
	{
		get;
		private set;
	}

	[Ancillary]
	protected IPathfindingService PathfindingService
	{
		get;
		private set;
	}

	[Ancillary]
	protected IWorldEntityMappingService WorldEntityMappingService
	{
		get;
		private set;
	}

	[Ancillary]
	protected IWorldPositionningService WorldPositionningService
	{
		get;
		private set;
	}

	public void ChangeSelection(Unit[] selectedUnits)
	{
		// With no garrison the call returns at once, and every cached value from the previous
		// selection stays as it was.
		if (this.Garrison == null)
		{
			return;
		}
		this.SelectedUnits = selectedUnits;
		this.TransferedUnitGuids = new GameEntityGUID[selectedUnits.Length];
		this.NewUnitSlotCount = 0;
		this.minimalMovementPoints = float.MaxValue;
		for (int i = 0; i < selectedUnits.Length; i++)
		{
			this.TransferedUnitGuids[i] = selectedUnits[i].GUID;
			// The cast truncates each unit's value before it is added to the total.
			this.NewUnitSlotCount += (int)selectedUnits[i].GetPropertyValue(SimulationProperties.UnitSlotCount);
			float propertyValue = selectedUnits[i].GetPropertyValue(SimulationProperties.Movement);
			if (propertyValue < this.minimalMovementPoints)
			{
				this.minimalMovementPoints = propertyValue;
			}
		}
		if (this.SelectedUnits != null && this.SelectedUnits.Length > 0)
		{
			// Built from the source garrison and the selected units. It is the context for every
			// passability and stop test below.
			this.pathfindingContext = new PathfindingContext(this.Garrison.GUID, this.Garrison.Empire, selectedUnits, 0f, 0f);
			this.UpdateGarrisonByWorldPosition();
		}
		else if (this.transferTarget != null)
		{
			this.transferTarget.SetActive(false);
		}
		// Places the arrow at the garrison, hides it, and refreshes the neighbour map when units
		// are selected.
		this.OnGarrisonPositionChanged();
	}

	protected override void GameChange(Cyrotor.Unity.Game.IGame game)
	{
		base.GameChange(game);
		if (game != null)
		{
			this.WorldPositionningService = base.GameService.Game.Services.GetService<IWorldPositionningService>();
			this.GameEntityRepositoryService = base.GameService.Game.Services.GetService<IGameEntityRepositoryService>();
			this.PathfindingService = base.GameService.Game.Services.GetService<IPathfindingService>();
		}
		else
		{
			this.WorldPositionningService = null;
			this.GameEntityRepositoryService = null;
			this.PathfindingService = null;
		}
	}

	protected override void OnCursorActivate(bool activate, params object[] parameters)
	{
		base.OnCursorActivate(activate, parameters);
		if (activate)
		{
			return;
		}
		// Clearing the selection on deactivation means a later activation must call
		// ChangeSelection before the cursor handlers are used.
		this.SelectedUnits = null;
	}

	protected override void OnCursorDown(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorDown(mouseButton, cursorTargets);
		MouseButton mouseButton2 = mouseButton;
		if (mouseButton2 != MouseButton.Right)
		{
			return;
		}
		WorldPosition highlightedWorldPosition = WorldCursor.HighlightedWorldPosition;
		// Re-evaluates only when the pointer reaches a different tile, so the markers are not
		// rebuilt on every event.
		if (highlightedWorldPosition != this.lastPosition)
		{
			if (this.IsTransferable(highlightedWorldPosition))
			{
				this.GenerateTransferTarget(highlightedWorldPosition);
				if (this.Cursor != null)
				{
					this.Cursor.SetActive(true);
					// Points the arrow from the garrison toward the destination marker. Normalize
					// makes the vector unit length before it is used as the forward direction.
					Vector3 vector = this.transferTarget.transform.position - this.Cursor.transform.position;
					vector.Normalize();
					this.Cursor.transform.forward = vector;
				}
			}
			else
			{
				if (this.Cursor != null)
				{
					this.Cursor.SetActive(false);
				}
				if (this.transferTarget != null)
				{
					this.transferTarget.SetActive(false);
				}
			}
			this.lastPosition = highlightedWorldPosition;
		}
	}

	protected override void OnCursorDrag(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorDrag(mouseButton, cursorTargets);
		MouseButton mouseButton2 = mouseButton;
		if (mouseButton2 != MouseButton.Right)
		{
			return;
		}
		WorldPosition highlightedWorldPosition = WorldCursor.HighlightedWorldPosition;
		if (highlightedWorldPosition != this.lastPosition)
		{
			if (this.IsTransferable(highlightedWorldPosition))
			{
				this.GenerateTransferTarget(highlightedWorldPosition);
				if (this.Cursor != null)
				{
					Vector3 vector = this.transferTarget.transform.position - this.Cursor.transform.position;
					vector.Normalize();
					this.Cursor.transform.forward = vector;
					this.Cursor.SetActive(true);
				}
			}
			else
			{
				if (this.Cursor != null)
				{
					this.Cursor.SetActive(false);
				}
				if (this.transferTarget != null)
				{
					this.transferTarget.SetActive(false);
				}
			}
			this.lastPosition = highlightedWorldPosition;
		}
	}

	protected override void OnCursorUp(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorUp(mouseButton, cursorTargets);
		// With nothing selected, release does nothing, not even hiding the markers.
		if (this.SelectedUnits.Length == 0)
		{
			return;
		}
		MouseButton mouseButton2 = mouseButton;
		if (mouseButton2 != MouseButton.Right)
		{
			return;
		}
		WorldPosition highlightedWorldPosition = WorldCursor.HighlightedWorldPosition;
		// An occupied neighbour means a join. When the join is rejected, feedback is given only
		// for a shortage of slots.
		if (this.garrisonByWorldPosition.ContainsKey(highlightedWorldPosition))
		{
			if (this.IsTransferable(highlightedWorldPosition))
			{
				IGarrison garrison = this.garrisonByWorldPosition[highlightedWorldPosition];
				OrderTransferUnits order = new OrderTransferUnits(this.Garrison.Empire.Index, this.Garrison.GUID, garrison.GUID, this.TransferedUnitGuids);
				this.Garrison.Empire.PlayerControllers.Client.PostOrder(order);
			}
			else
			{
				IGarrison garrison = this.garrisonByWorldPosition[highlightedWorldPosition];
				// Free slots are clamped at zero. For example, MaximumUnitSlot 8 and
				// CurrentUnitSlot 6 give 2, so a selection needing 3 slots shows the warning with
				// 2. The warning appears only if the target is an Army.
				int freeSlotCount = Mathf.Max(garrison.MaximumUnitSlot - garrison.CurrentUnitSlot, 0);
				if (this.NewUnitSlotCount > freeSlotCount)
				{
					Army army = garrison as Army;
					if (army != null)
					{
						string warning = string.Format(AgeLocalizer.Instance.LocalizeString("%UnitsTransferNotEnoughSlotsInTargetArmy"), freeSlotCount);
						QuickWarningPanel.Show(warning);
					}
				}
			}
		}
		else if (this.IsTransferable(highlightedWorldPosition))
		{
			// The empty neighbour passed IsTransferable, so the selected units leave the garrison
			// to form a new army on that tile.
			OrderTransferGarrisonToNewArmy order = new OrderTransferGarrisonToNewArmy(this.Garrison.Empire.Index, this.Garrison.GUID, this.TransferedUnitGuids, highlightedWorldPosition, StaticString.Empty, false);
			this.Garrison.Empire.PlayerControllers.Client.PostOrder(order);
		}
		else if (this.SelectedUnits.Length < this.Garrison.StandardUnits.Count && (!this.PathfindingService.IsTilePassable(highlightedWorldPosition, this.pathfindingContext, default(PathfindingFlags)) || !this.PathfindingService.IsTransitionPassable(this.GarrisonPosition, highlightedWorldPosition, this.pathfindingContext, default(PathfindingFlags), null)))
		{
			// Reached only when a part of the garrison is selected and either the tile or the step
			// from the garrison is impassable. Other rejected empty tiles give no feedback.
			QuickWarningPanel.Show("%UnitsTransferCannotReachDestination");
		}
		// Both markers are hidden after every release, whatever the outcome.
		if (this.Cursor != null)
		{
			this.Cursor.SetActive(false);
		}
		if (this.transferTarget != null)
		{
			this.transferTarget.SetActive(false);
		}
		this.lastPosition = WorldPosition.Invalid;
	}

	protected void OnGarrisonPositionChanged()
	{
		// The arrow is created once and reused. If creation fails, the method continues without
		// it.
		if (this.Cursor == null)
		{
			GameObject gameObject = this.WorldEntityMappingService.Instantiate(null, "TransferUnitsPlacementCursor", null);
			if (gameObject != null)
			{
				this.Cursor = gameObject;
			}
		}
		if (this.Cursor != null)
		{
			if (this.Garrison != null)
			{
				WorldPatch worldPatch = base.GlobalPositionningService.GetWorldPatch(this.GarrisonPosition);
				// The arrow is parented to the patch's transform and its local values reset, and
				// then its world position is set to the garrison tile.
				this.Cursor.transform.parent = worldPatch.RootedTransform;
				this.Cursor.transform.localPosition = Vector3.zero;
				this.Cursor.transform.localRotation = Quaternion.identity;
				Vector3 a = base.GlobalPositionningService.Get3DPosition(this.GarrisonPosition);
				this.Cursor.transform.position = a;
			}
			this.Cursor.SetActive(false);
		}
		// Refreshes the neighbour map, because the garrison may now border different armies.
		if (this.SelectedUnits.Length > 0)
		{
			this.UpdateGarrisonByWorldPosition();
		}
	}

	protected override void WorldViewTechniqueChange(WorldViewTechnique technique)
	{
		base.WorldViewTechniqueChange(technique);
		if (technique != null)
		{
			this.WorldEntityMappingService = technique.GetService<IWorldEntityMappingService>();
		}
		else
		{
			this.WorldEntityMappingService = null;
		}
	}

	protected bool IsTransferable(WorldPosition neighbourg)
	{
		// Exact comparison, so any unit with exactly zero movement blocks the whole selection.
		if (this.minimalMovementPoints == 0f)
		{
			return false;
		}
		if (this.pathfindingContext == null)
		{
			return false;
		}
		bool result = false;
		// The tile must be exactly one step away, passable, and reachable from the garrison's tile
		// for the selected units.
		if (this.WorldPositionningService.GetDistance(this.GarrisonPosition, neighbourg) == 1 && this.PathfindingService.IsTilePassable(neighbourg, this.pathfindingContext, default(PathfindingFlags)) && this.PathfindingService.IsTransitionPassable(this.GarrisonPosition, neighbourg, this.pathfindingContext, default(PathfindingFlags), null))
		{
			if (this.garrisonByWorldPosition.ContainsKey(neighbourg))
			{
				IGarrison garrison = this.garrisonByWorldPosition[neighbourg];
				// All selected slots must fit. For example, 3 new slots plus 5 used against a
				// maximum of 8 passes, but 3 plus 6 fails.
				result = (this.NewUnitSlotCount + garrison.CurrentUnitSlot <= garrison.MaximumUnitSlot);
			}
			else if (this.SelectedUnits.Length > 0 && this.SelectedUnits.Length < this.Garrison.StandardUnits.Count)
			{
				// A new army needs at least one unit but not every standard unit selected, and the
				// tile must allow stopping.
				result = this.PathfindingService.IsTileStopable(neighbourg, this.pathfindingContext, default(PathfindingFlags), null);
			}
		}
		return result;
	}

	private void UpdateGarrisonByWorldPosition()
	{
		this.garrisonByWorldPosition.Clear();
		// Checks the six orientations, one tile away each, and rebuilds the map from scratch.
		for (int i = 0; i < 6; i++)
		{
			WorldPosition neighbourTile = this.WorldPositionningService.GetNeighbourTile(this.GarrisonPosition, (WorldOrientation)i, 1);
			Army armyAtPosition = this.WorldPositionningService.GetArmyAtPosition(neighbourTile);
			// Armies of other empires are left out, so their tiles count as unoccupied here.
			if (armyAtPosition != null && armyAtPosition.Empire == this.Garrison.Empire)
			{
				this.garrisonByWorldPosition.Add(neighbourTile, armyAtPosition);
			}
		}
	}

	private void GenerateTransferTarget(WorldPosition worldPosition)
	{
		if (this.transferTarget == null)
		{
			// The destination marker is created once. If creation fails, the method returns and no
			// marker is shown.
			GameObject gameObject = this.WorldEntityMappingService.Instantiate(null, "TransferUnitsPlacementCursor.Destination", null);
			if (gameObject == null)
			{
				return;
			}
			this.transferTarget = gameObject;
		}
		WorldPatch worldPatch = base.GlobalPositionningService.GetWorldPatch(worldPosition);
		Vector3 position = base.GlobalPositionningService.Get3DPosition(worldPosition);
		// The marker is parented to the tile's world patch, its local values reset, and then it is
		// moved to the tile's world position.
		this.transferTarget.transform.parent = worldPatch.RootedTransform;
		this.transferTarget.transform.localPosition = Vector3.zero;
		this.transferTarget.transform.localRotation = Quaternion.identity;
		this.transferTarget.transform.position = position;
		this.transferTarget.SetActive(true);
	}
}
