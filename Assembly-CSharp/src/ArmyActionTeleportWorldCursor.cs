/*
 * Lets the player pick a teleport destination for an army on the world map. Activation reads an
 * Army and the action from the parameters, places a destination marker on each target that has a
 * valid world position, and sets up an origin object at the army's tile. The origin's
 * BattleArrowRenderer, tinted with the empire color, draws an arrow from the army to the
 * highlighted marker and hides when nothing is highlighted. A left click finds the target whose
 * tile matches the highlighted marker, runs the action on it, and then leaves the cursor.
 * Deactivation destroys the markers, hides the arrow and drops the army and action.
 */
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using UnityEngine;

public class ArmyActionTeleportWorldCursor : WorldCursor, IWorldPlacementCursorWithCaption
{
	/// <summary>
	/// Destination markers, one per target with a valid position, which DestroyHighlights destroys
	/// and clears.
	/// </summary>
	protected List<GameObject> gameObjects = new List<GameObject>();

	/// <summary>
	/// Targets from the last FillTargets call; clicks are resolved by matching a target's tile to
	/// the highlighted marker's tile.
	/// </summary>
	protected List<IGameEntity> targets = new List<IGameEntity>();

	/// <summary>
	/// Passed by ref to FillTargets, so the action may replace the list; nothing else here reads
	/// it.
	/// </summary>
	protected List<StaticString> failureFlags = new List<StaticString>();

	/// <summary>
	/// Mapping keys passed to WorldEntityMappingService.Instantiate: one for the origin object, one
	/// for each destination marker.
	/// </summary>
	private static readonly string TeleportCursorOriginMapping = "TeleportCursor.Origin";

	private static readonly string TeleportCursorDestinationMapping = "TeleportCursor.Destination";

	[Ancillary]
	protected IGameEntityRepositoryService GameEntityRepositoryService { get; private set; }

	[Ancillary]
	protected IWorldEntityMappingService WorldEntityMappingService { get; private set; }

	[Ancillary]
	protected IWorldPositionningService WorldPositionningService { get; private set; }

	string IWorldPlacementCursorWithCaption.CaptionText => "%ArmyTeleportCursorCaption";

	private Army Army { get; set; }

	private IArmyActionWithTargetSelection ArmyAction { get; set; }

	private GameObject Cursor { get; set; }

	private CursorTarget HighlightedCursorTarget { get; set; }

	private WorldPosition SourcePosition { get; set; }

	public ArmyActionTeleportWorldCursor()
	{
		base.IsStatic = true;
		IsAbleToBackOnLeftClick = false;
		base.AllowSelection = false;
        // The shift turns a layer index into a one-bit mask, e.g. index 9 gives 512, so only that
        // layer is selected.
        base.LayerMask = 1 << UnityEngine.LayerMask.NameToLayer(TransferUnitWorldPlacementCursor.LayerName);
	}

	protected virtual void CreateHighlights()
	{
		if (ArmyAction == null)
		{
			return;
		}
		// gameObjects is not cleared here, so callers must destroy the old markers first, as
		// ResetHightlights does.
		targets.Clear();
		failureFlags.Clear();
		ArmyAction.FillTargets(Army, targets, ref failureFlags);
		if (targets.Count == 0)
		{
			return;
		}
		foreach (IGameEntity target in targets)
		{
			// A target without a valid world position gets no marker and cannot be chosen by
			// clicking.
			if (!(target is IGameEntityWithWorldPosition { WorldPosition: var worldPosition }) || !worldPosition.IsValid)
			{
				continue;
			}
			GameObject destinationMarker = WorldEntityMappingService.Instantiate(null, TeleportCursorDestinationMapping);
			if (!(destinationMarker != null))
			{
				continue;
			}
			WorldPatch worldPatch = GlobalPositionningService.GetWorldPatch(worldPosition);
			// The marker is parented to the tile's patch, then moved to the tile's exact 3D point;
			// the local reset only clears leftover offset and rotation.
			destinationMarker.transform.parent = worldPatch.RootedTransform;
			destinationMarker.transform.localPosition = Vector3.zero;
			destinationMarker.transform.localRotation = Quaternion.identity;
			Vector3 position = GlobalPositionningService.Get3DPosition(worldPosition);
			destinationMarker.transform.position = position;
			gameObjects.Add(destinationMarker);
		}
	}

	protected virtual void DestroyHighlights()
	{
		for (int i = 0; i < gameObjects.Count; i++)
		{
			UnityEngine.Object.Destroy(gameObjects[i]);
		}
		// Only the markers are cleared; targets stay until the next CreateHighlights clears them.
		gameObjects.Clear();
	}

	protected override void GameChange(IGame game)
	{
		base.GameChange(game);
		if (game != null)
		{
			WorldEntityMappingService = GameService.Game.Services.GetService<IWorldEntityMappingService>();
			WorldPositionningService = GameService.Game.Services.GetService<IWorldPositionningService>();
			GameEntityRepositoryService = GameService.Game.Services.GetService<IGameEntityRepositoryService>();
			return;
		}
		// With no game, markers and references are dropped so nothing from the old game is kept.
		DestroyHighlights();
		WorldEntityMappingService = null;
		WorldPositionningService = null;
		GameEntityRepositoryService = null;
		Army = null;
		ArmyAction = null;
	}

	protected override void OnCursorActivate(bool activate, params object[] parameters)
	{
		base.OnCursorActivate(activate);
		if (activate)
		{
			OnCursorActivate(parameters);
		}
		else
		{
			OnCursorDeactivate();
		}
	}

	protected virtual void OnCursorActivate(params object[] parameters)
	{
		if (parameters != null)
		{
			// This is an exact type match, so an instance of a subclass of Army is not found and
			// the cursor backs out.
			Army = parameters.FirstOrDefault((object iterator) =>
				iterator != null && iterator.GetType() == typeof(Army)) as Army;
			ArmyAction = parameters.FirstOrDefault((object iterator) =>
				iterator is IArmyActionWithTargetSelection) as IArmyActionWithTargetSelection;
		}
		// If any required piece is missing, the cursor ends through Back() before any marker or
		// arrow is set up.
		if (Army == null)
		{
			Back();
			return;
		}
		if (!(Army is IWorldPositionable))
		{
			Back();
			return;
		}
		if (ArmyAction == null)
		{
			Back();
			return;
		}
		SourcePosition = ((IWorldPositionable)Army).WorldPosition;
		CreateHighlights();
		// The origin object is created once and reused on later activations.
		if (Cursor == null)
		{
			GameObject originMarker = WorldEntityMappingService.Instantiate(null, TeleportCursorOriginMapping);
			if (originMarker != null)
			{
				Cursor = originMarker;
			}
		}
		if (Cursor != null)
		{
			WorldPatch worldPatch = GlobalPositionningService.GetWorldPatch(SourcePosition);
			// The origin is parented one level above the patch's rooted transform, not to the
			// patch itself as the markers are.
			Cursor.transform.parent = worldPatch.RootedTransform.parent.transform;
			Cursor.transform.localPosition = Vector3.zero;
			Cursor.transform.localRotation = Quaternion.identity;
			Vector3 position = GlobalPositionningService.Get3DPosition(SourcePosition);
			Cursor.transform.position = position;
			BattleArrowRenderer battleArrowRenderer = Cursor.GetComponent<BattleArrowRenderer>();
			if (battleArrowRenderer != null)
			{
				battleArrowRenderer.StartPos = position;
				// The empire color keeps the arrow's existing alpha and is used for both ends, so
				// the arrow has one uniform tint.
				Color startColor = new Color(Army.Empire.Color.r, Army.Empire.Color.g, Army.Empire.Color.b, battleArrowRenderer.StartColor.a);
				battleArrowRenderer.StartColor = startColor;
				battleArrowRenderer.EndColor = startColor;
				// The arrow stays hidden until a target is highlighted.
				battleArrowRenderer.Hide = true;
				battleArrowRenderer.AutoDeactivateGameObjectAtEndOfAnimation = true;
			}
		}
	}

	protected override void OnCursorClick(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorClick(mouseButton, cursorTargets);
		switch (mouseButton)
		{
		case MouseButton.Left:
			if (HighlightedCursorTarget != null)
			{
				IPlayerControllerRepositoryService playerControllerRepositoryService = GameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
				if (playerControllerRepositoryService != null)
				{
					// The highlighted marker's position is turned back into a tile and compared
					// with each target's tile to find the target to execute.
					WorldPosition highlightedPosition = GlobalPositionningService.GetWorldPosition(HighlightedCursorTarget.transform.position);
					if (highlightedPosition.IsValid)
					{
						IGameEntity target = targets.FirstOrDefault((IGameEntity iterator) =>
							((IGameEntityWithWorldPosition)iterator).WorldPosition == highlightedPosition);
						if (target != null)
						{
							((ArmyAction)ArmyAction).Execute(Army, playerControllerRepositoryService.ActivePlayerController, out var _, null, target);
						}
					}
				}
				// A left click always ends the cursor, whether or not the action ran.
				Back();
			}
			else
			{
				Back();
			}
			break;
		}
	}

	protected virtual void OnCursorDeactivate()
	{
		DestroyHighlights();
		if (Cursor != null)
		{
			BattleArrowRenderer battleArrowRenderer = Cursor.GetComponent<BattleArrowRenderer>();
			if (battleArrowRenderer != null)
			{
				// Only the arrow is hidden; the origin object is kept for the next activation.
				battleArrowRenderer.Hide = true;
			}
		}
		Army = null;
		ArmyAction = null;
	}

	protected override void OnHighlightChanged(Cyrotor.Unity.View.CursorTarget[] cursorTargets, List<Cyrotor.Unity.View.CursorTarget> highlightedCursorTarget)
	{
		base.OnHighlightChanged(cursorTargets, highlightedCursorTarget);
		HighlightedCursorTarget = null;
		bool anyHighlighted = false;
		// Only the first highlighted target counts, and the loop stops there.
		for (int i = 0; i < cursorTargets.Length; i++)
		{
			if (cursorTargets[i].Highlighted)
			{
				anyHighlighted = true;
				if (Cursor != null)
				{
					// The start point is recomputed from the army's tile each time, and the origin
					// is moved back there before it is turned toward the target.
					Vector3 startPosition = GlobalPositionningService.Get3DPosition(SourcePosition);
					BattleArrowRenderer battleArrowRenderer = Cursor.GetComponent<BattleArrowRenderer>();
					if (battleArrowRenderer != null)
					{
						battleArrowRenderer.StartPos = startPosition;
						// The arrow runs from the army's tile to the highlighted marker's position
						// and becomes visible.
						battleArrowRenderer.EndPos = cursorTargets[i].transform.position;
						battleArrowRenderer.Hide = false;
					}
					Cursor.transform.position = startPosition;
					Cursor.SetActive(true);
					Vector3 normalized = (cursorTargets[i].transform.position - Cursor.transform.position).normalized;
					Cursor.transform.forward = normalized;
				}
				HighlightedCursorTarget = cursorTargets[i] as CursorTarget;
				break;
			}
		}
		// With nothing highlighted the arrow is hidden, but the origin object itself is not
		// deactivated.
		if (!anyHighlighted && Cursor != null)
		{
			BattleArrowRenderer battleArrowRenderer = Cursor.GetComponent<BattleArrowRenderer>();
			if (battleArrowRenderer != null)
			{
				battleArrowRenderer.Hide = true;
			}
		}
	}

	protected virtual void ResetHightlights()
	{
		// Rebuilds the markers from a fresh target list; the destroy comes first because
		// CreateHighlights only adds markers.
		DestroyHighlights();
		CreateHighlights();
	}

	protected override void WorldViewTechniqueChange(WorldViewTechnique technique)
	{
		base.WorldViewTechniqueChange(technique);
		if (technique != null)
		{
			// The view technique's mapping service replaces the one taken from the game, and is
			// cleared when there is no technique.
			WorldEntityMappingService = technique.GetService<IWorldEntityMappingService>();
		}
		else
		{
			WorldEntityMappingService = null;
		}
	}
}
