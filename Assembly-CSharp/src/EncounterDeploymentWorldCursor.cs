/*
 * Lets the player move a selected battle unit during encounter deployment with the right mouse
 * button. Pressing or dragging over a tile with no battle unit previews a path from the unit to
 * the hovered tile through GeneratePath; pressing over a battle unit discards the preview.
 * Releasing with a path posts an OrderChangeUnitDeployment to the path's destination for the
 * unit's contender, then drops the path. Selection, WorldPath, WorldPosition and Contender are
 * shared state, and changing Selection clears the path and looks up the new Contender.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
public class EncounterDeploymentWorldCursor : EncounterWorldCursor
{
	public EncounterDeploymentWorldCursor()
	{
		base.AllowSelection = true;
	}

    //世界的路径
	public WorldPath WorldPath { get; set; }

	/// <summary>
	/// Set by OnHighlightChanged to the first highlighted battle unit target, or null; a right
	/// press over a unit clears the path instead of building one.
	/// </summary>
	public WorldBattleUnitCursorTarget HighlightedBattleUnit { get; set; }

	protected override WorldBattleUnitCursorTarget Selection
	{
		get
		{
			return base.Selection;
		}
		// Assigning the current value does nothing. Otherwise any rendered path is removed, and
		// Contender becomes the first contender whose garrison holds the selected unit, or null
		// when none does or the selection is cleared.
		set
		{
			if (base.Selection == value)
			{
				return;
			}
			if (base.Selection != null && this.WorldPath != null)
			{
				if (this.PathRendererService != null)
				{
					this.PathRendererService.RemovePath(this.WorldPath);
				}
				this.WorldPath = null;
			}
			base.Selection = value;
			this.Contender = null;
			if (base.Selection != null)
			{
				for (int i = 0; i < this.Contenders.Length; i++)
				{
					if (this.Contenders[i].Garrison.Units.Contains(base.Selection.WorldBattleUnit.Unit))
					{
						this.Contender = this.Contenders[i];
						break;
					}
				}
			}
		}
	}

	private Contender Contender { get; set; }

	[Ancillary]
	private IPathfindingService PathfindingService { get; set; }

	[Ancillary]
	private IPathRendererService PathRendererService { get; set; }

	/// <summary>
	/// The hovered tile the current path was built for. GeneratePath recomputes only when the
	/// hovered tile differs, so resetting this to Invalid forces the next call to recompute.
	/// </summary>
	private WorldPosition WorldPosition { get; set; }

	public override void LateUpdate()
	{
		base.LateUpdate();
	}

	protected override void ChangeCursor(Type cursorType, CursorTarget cursorTarget, IGameEntity gameEntity)
	{
		// A cursor change aimed at this same encounter is ignored rather than passed to the base.
		if (gameEntity is Encounter && this.Encounter == gameEntity)
		{
			return;
		}
		base.ChangeCursor(cursorType, cursorTarget, gameEntity);
	}

	protected override void GameChange(IGame game)
	{
		base.GameChange(game);
		if (game != null)
		{
			// The pathfinding service comes from the game's services; the path renderer comes from
			// the world view technique.
			this.PathfindingService = base.GameService.Game.Services.GetService<IPathfindingService>();
		}
		else
		{
			this.PathfindingService = null;
		}
	}

	protected override void OnCursorActivate(params object[] parameters)
	{
		base.OnCursorActivate(parameters);
		// Selection starts empty and WorldPosition invalid, so the first right press builds a
		// path.
		this.Selection = null;
		this.WorldPosition = WorldPosition.Invalid;
	}

	protected override void OnCursorClick(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorClick(mouseButton, cursorTargets);
	}

	protected override void OnCursorDeactivate()
	{
		base.OnCursorDeactivate();
		this.Selection = null;
		base.CursorTargetService.Select(null);
	}

	protected override void OnCursorDown(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		// Right press and right drag run the same logic, so the preview follows the hovered tile
		// while the button is held.
		base.OnCursorDown(mouseButton, cursorTargets);
		MouseButton mouseButton2 = mouseButton;
		if (mouseButton2 != MouseButton.Right)
		{
		}
		else
		{
			if (this.HighlightedBattleUnit == null)
			{
				this.GeneratePath();
			}
			else if (this.WorldPath != null)
			{
				this.PathRendererService.RemovePath(this.WorldPath);
				this.WorldPath = null;
				this.WorldPosition = WorldPosition.Invalid;
			}
		}
	}

	protected override void OnCursorDrag(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorDrag(mouseButton, cursorTargets);
		MouseButton mouseButton2 = mouseButton;
		if (mouseButton2 != MouseButton.Right)
		{
		}
		else
		{
			if (this.HighlightedBattleUnit == null)
			{
				this.GeneratePath();
			}
			else if (this.WorldPath != null)
			{
				this.PathRendererService.RemovePath(this.WorldPath);
				this.WorldPath = null;
                //世界的位置路径
				this.WorldPosition = WorldPosition.Invalid;
			}
		}
	}

	protected override void OnCursorUp(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorUp(mouseButton, cursorTargets);
		MouseButton mouseButton2 = mouseButton;
		if (mouseButton2 != MouseButton.Right)
		{
		}
		else
		{
			if (this.WorldPath != null)
			{
				// The order is posted only when a contender was found for the selection. The path
				// is removed and WorldPosition reset either way, so the next right press starts a
				// fresh path.
				if (this.PlayerControllerRepositoryService != null && this.Contender != null)
				{
					OrderChangeUnitDeployment order = new OrderChangeUnitDeployment(this.Encounter.GUID, this.Contender.GUID, this.Selection.WorldBattleUnit.Unit.GUID, this.WorldPath.Destination);
					this.PlayerControllerRepositoryService.ActivePlayerController.PostOrder(order);
				}
				this.PathRendererService.RemovePath(this.WorldPath);
				this.WorldPath = null;
				this.WorldPosition = WorldPosition.Invalid;
			}
		}
	}

	protected override void OnHighlightChanged(Cyrotor.Unity.View.CursorTarget[] cursorTargets, List<Cyrotor.Unity.View.CursorTarget> highlightedCursorTarget)
	{
		base.OnHighlightChanged(cursorTargets, highlightedCursorTarget);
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
			this.PathRendererService = technique.GetService<IPathRendererService>();
		}
		else
		{
			this.PathRendererService = null;
		}
	}

	/// <summary>
	/// Builds or refreshes the path preview from the selected unit to
	/// WorldCursor.HighlightedWorldPosition. With no selection it only clears the path, and
	/// hovering the unit's own tile leaves no path. Both searches pass the IgnoreArmies,
	/// IgnoreCities, IgnoreClosedBorders, IgnoreEncounterAreas, IgnoreFogOfWar, IgnoreZoneOfControl
	/// and IgnorePOI flags.
	/// </summary>
	private void GeneratePath()
	{
		if (this.Selection == null)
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
			}
			if (this.WorldPosition == this.Selection.WorldBattleUnit.WorldPosition)
			{
				this.WorldPath = null;
				return;
			}
			PathfindingResult lastPath = null;
			if (this.Contender != null)
			{
				// A unit with a contender may only path to tiles in its deployment area, over that
				// deployment's walkable tiles; outside it the search is skipped and the previous
				// WorldPath is dropped, its render already removed.
				if (this.Contender.Deployment.DeploymentArea.Contains(this.WorldPosition))
				{
					lastPath = this.PathfindingService.FindPath(this.Selection.WorldBattleUnit.Unit, this.Selection.WorldBattleUnit.WorldPosition, this.WorldPosition, PathfindingManager.RequestMode.Default, new PathfindingWorldContext(this.Contender.Deployment.WalkablePositions, null), PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreCities | PathfindingFlags.IgnoreClosedBorders | PathfindingFlags.IgnoreEncounterAreas | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnoreZoneOfControl | PathfindingFlags.IgnorePOI, null);
				}
				else
				{
					this.WorldPath = null;
				}
			}
			else
			{
				lastPath = this.PathfindingService.FindPath(this.Selection.WorldBattleUnit.Unit, this.Selection.WorldBattleUnit.WorldPosition, this.WorldPosition, PathfindingManager.RequestMode.Default, null, PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreCities | PathfindingFlags.IgnoreClosedBorders | PathfindingFlags.IgnoreEncounterAreas | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnoreZoneOfControl | PathfindingFlags.IgnorePOI, null);
			}
			// A found path is built into the reused WorldPath and rendered starting from the
			// unit's current tile.
			if (lastPath != null)
			{
				if (this.WorldPath == null)
				{
					this.WorldPath = new WorldPath();
				}
				this.WorldPath.Build(this.Selection.WorldBattleUnit.Unit, lastPath, 20, true);
				this.PathRendererService.RenderPath(this.WorldPath, this.Selection.WorldBattleUnit.WorldPosition);
			}
		}
	}
}
