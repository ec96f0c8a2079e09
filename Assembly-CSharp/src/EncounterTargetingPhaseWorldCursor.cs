/*
 * Lets the player, during an encounter's targeting phase, select a battle unit, preview a move
 * path with the right button, and post OrderChangeUnitTargeting orders to the active player
 * controller. Selecting a unit removes any drawn path and finds the contender whose garrison holds
 * that unit, and every order carries that contender's GUID. Right button down and drag call
 * GeneratePath when no battle unit is highlighted or Left Alt is held. GeneratePath asks the
 * pathfinding service for a route from the unit to the highlighted position inside the encounter
 * area and gives it to the path renderer. On release, one order is posted: the unit alone (Alt
 * over itself), the previewed position, or the highlighted unit as a target. The two services are
 * set on game and view technique changes and are null in between.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.View;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EncounterTargetingPhaseWorldCursor : EncounterWorldCursor
{
	public WorldPath WorldPath { get; set; }

	public WorldBattleUnitCursorTarget HighlightedBattleUnit { get; set; }

	protected override WorldBattleUnitCursorTarget Selection
	{
		get
		{
			return base.Selection;
		}
		set
		{
			// Only a real change runs this. The old selection's path is removed and dropped, then
			// Contender is found again from the new unit's garrison.
			if (Selection != value)
			{
				if (Selection != null && this.WorldPath != null)
				{
					if (this.PathRendererService != null)
					{
						this.PathRendererService.RemovePath(this.WorldPath);
					}
					this.WorldPath = null;
				}
				base.Selection = value;
				// Reset before the search, so a null selection, or a unit in no contender's
				// garrison, leaves Contender null rather than stale.
				this.Contender = null;
				if (Selection != null)
				{
					for (int i = 0; i < this.Contenders.Length; i++)
					{
						if (this.Contenders[i].Garrison.Units.Contains(Selection.WorldBattleUnit.Unit))
						{
							this.Contender = this.Contenders[i];
							break;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Set only by the Selection setter. OnCursorUp reads its GUID for every order it posts.
	/// </summary>
	private Contender Contender { get; set; }

	[Ancillary]
	private IPathfindingService PathfindingService { get; set; }

	[Ancillary]
	private IPathRendererService PathRendererService { get; set; }

	/// <summary>
	/// The highlighted position the current preview was built for. Invalid means no preview, so the
	/// next valid highlight always triggers a rebuild.
	/// </summary>
	private WorldPosition WorldPosition { get; set; }

	public EncounterTargetingPhaseWorldCursor()
	{
		this.IsAbleToBackOnLeftClick = true;
		this.IsAbleToBackOnRightClick = false;
		base.IsStatic = false;
		base.AllowSelection = true;
	}

	protected override void ChangeCursor(Type cursorType, CursorTarget cursorTarget, IGameEntity gameEntity)
	{
		// Changes for this cursor's own encounter are ignored, so pointing at the encounter keeps
		// the targeting cursor active. Any other entity passes through to the base.
		if (!(gameEntity is Encounter) || this.Encounter != gameEntity)
		{
			base.ChangeCursor(cursorType, cursorTarget, gameEntity);
		}
	}

	protected override void ChangeCursorFromEncounterState(EncounterState encounterState)
	{
	}

	protected override void GameChange(IGame game)
	{
		base.GameChange(game);
		if (game != null)
		{
			// The service is read from GameService.Game, not from the game argument.
			this.PathfindingService = GameService.Game.Services.GetService<IPathfindingService>();
		}
		else
		{
			this.PathfindingService = null;
		}
	}

	protected override void OnCursorActivate(params object[] parameters)
	{
		base.OnCursorActivate(parameters);
		// Assigning null through the setter also removes a path left from an earlier selection.
		Selection = null;
		this.WorldPosition = WorldPosition.Invalid;
	}

	protected override void OnCursorDeactivate()
	{
		base.OnCursorDeactivate();
		Selection = null;
		CursorTargetService.Select(null);
		// The setter removes a path only when a selection existed, so a path present without a
		// selection is cleared here.
		if (this.WorldPath != null)
		{
			this.PathRendererService.RemovePath(this.WorldPath);
			this.WorldPath = null;
		}
	}

	protected override void OnCursorDown(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorDown(mouseButton, cursorTargets);
		switch (mouseButton)
		{
		case MouseButton.Right:
			// Holding Alt forces a preview even over a unit. Otherwise, hovering a unit drops the
			// preview and resets WorldPosition, so returning to the same tile draws the path
			// again.
			if (this.HighlightedBattleUnit == null || Input.GetKey(KeyCode.LeftAlt))
			{
				this.GeneratePath();
			}
			else if (this.WorldPath != null)
			{
				this.PathRendererService.RemovePath(this.WorldPath);
				this.WorldPath = null;
				this.WorldPosition = WorldPosition.Invalid;
			}
			break;
		}
	}

	protected override void OnCursorDrag(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorDrag(mouseButton, cursorTargets);
		switch (mouseButton)
		{
		case MouseButton.Right:
			// Same rule as OnCursorDown, applied on every drag event so the preview follows the
			// pointer.
			if (this.HighlightedBattleUnit == null || Input.GetKey(KeyCode.LeftAlt))
			{
				this.GeneratePath();
			}
			else if (this.WorldPath != null)
			{
				this.PathRendererService.RemovePath(this.WorldPath);
				this.WorldPath = null;
				this.WorldPosition = WorldPosition.Invalid;
			}
			break;
		}
	}

	protected override void OnCursorUp(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorUp(mouseButton, cursorTargets);
		switch (mouseButton)
		{
		case MouseButton.Right:
		{
			// Checks run in priority order: Alt released over the selected unit itself, then an
			// existing preview, then a valid target. At most one order is posted per release.
			if (Selection != null && this.HighlightedBattleUnit == Selection && Input.GetKey(KeyCode.LeftAlt))
			{
				OrderChangeUnitTargeting order = new OrderChangeUnitTargeting(this.Encounter.GUID, this.Contender.GUID, Selection.WorldBattleUnit.Unit.GUID);
				PlayerControllerRepositoryService.ActivePlayerController.PostOrder(order);
				break;
			}
			if (this.WorldPath != null)
			{
				// Uses the position the preview was built for, not the current highlight, then
				// clears the preview.
				OrderChangeUnitTargeting order = new OrderChangeUnitTargeting(this.Encounter.GUID, this.Contender.GUID, Selection.WorldBattleUnit.Unit.GUID, this.WorldPosition);
				PlayerControllerRepositoryService.ActivePlayerController.PostOrder(order);
				this.PathRendererService.RemovePath(this.WorldPath);
				this.WorldPath = null;
				this.WorldPosition = WorldPosition.Invalid;
				break;
			}
			// Every link from both units down to their encounter units must exist, and the
			// selected unit must accept the highlighted one as a target. The order also carries
			// the current highlighted position.
			if (this.HighlightedBattleUnit != null && this.HighlightedBattleUnit.WorldBattleUnit != null && Selection != null && Selection.WorldBattleUnit != null && Selection.WorldBattleUnit.EncounterUnit != null && Selection.WorldBattleUnit.EncounterUnit.IsUnitValidAsTarget(this.HighlightedBattleUnit.WorldBattleUnit.EncounterUnit))
			{
				OrderChangeUnitTargeting order = new OrderChangeUnitTargeting(this.Encounter.GUID, this.Contender.GUID, Selection.WorldBattleUnit.Unit.GUID, this.HighlightedBattleUnit.WorldBattleUnit.Unit.GUID, WorldCursor.HighlightedWorldPosition);
				PlayerControllerRepositoryService.ActivePlayerController.PostOrder(order);
			}
			break;
		}
		}
	}

	protected override void OnHighlightChanged(Cyrotor.Unity.View.CursorTarget[] cursorTargets, List<Cyrotor.Unity.View.CursorTarget> highlightedCursorTarget)
	{
		base.OnHighlightChanged(cursorTargets, highlightedCursorTarget);
		// The first battle unit among the highlighted targets wins. If there is none,
		// HighlightedBattleUnit becomes null.
		for (int i = 0; i < highlightedCursorTarget.Count; i++)
		{
			if (highlightedCursorTarget[i] is WorldBattleUnitCursorTarget)
			{
				this.HighlightedBattleUnit = (highlightedCursorTarget[i] as WorldBattleUnitCursorTarget);
				return;
			}
		}
		this.HighlightedBattleUnit = null;
	}

	protected override void WorldViewTechniqueChange(WorldViewTechnique technique)
	{
		base.WorldViewTechniqueChange(technique);
		if (technique != null)
		{
			// The renderer comes from the current technique, so it is replaced whenever the
			// technique switches.
			this.PathRendererService = technique.GetService<IPathRendererService>();
		}
		else
		{
			this.PathRendererService = null;
		}
	}

	/// <summary>
	/// Rebuilds only when the highlighted position differs from the last one. For example, dragging
	/// from tile A to tile B runs one search, and staying on B runs none.
	/// </summary>
	private void GeneratePath()
	{
		if (Selection == null)
		{
			if (this.WorldPath != null)
			{
				this.PathRendererService.RemovePath(this.WorldPath);
				this.WorldPath = null;
			}
			return;
		}
		if (WorldCursor.HighlightedWorldPosition != this.WorldPosition)
		{
			this.WorldPosition = WorldCursor.HighlightedWorldPosition;
			if (this.WorldPath != null)
			{
				this.PathRendererService.RemovePath(this.WorldPath);
				this.WorldPath = null;
			}
			// Pointing at the unit's own tile leaves no path drawn.
			if (this.WorldPosition == Selection.WorldBattleUnit.WorldPosition)
			{
				this.WorldPath = null;
			}
			else
			{
				PathfindingResult pathfindingResult = null;
				// A position outside the encounter's world area gets no search, so the old path
				// stays removed and nothing new is drawn.
				if (this.Encounter.WorldArea.WorldPositions.Contains(this.WorldPosition))
				{
					PathfindingFlags flags = PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreCities | PathfindingFlags.IgnoreClosedBorders | PathfindingFlags.IgnoreEncounterAreas | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnoreZoneOfControl | PathfindingFlags.IgnorePOI;
					pathfindingResult = this.PathfindingService.FindPath(Selection.WorldBattleUnit.Unit, Selection.WorldBattleUnit.WorldPosition, this.WorldPosition, PathfindingManager.RequestMode.Default, null, flags, null);
				}
				if (pathfindingResult != null)
				{
					if (this.WorldPath == null)
					{
						this.WorldPath = new WorldPath();
					}
					this.WorldPath.Build(Selection.WorldBattleUnit.Unit, pathfindingResult, 20, false);
					// The path is drawn starting from the unit's current position.
					this.PathRendererService.RenderPath(this.WorldPath, Selection.WorldBattleUnit.WorldPosition);
				}
			}
		}
	}
}
