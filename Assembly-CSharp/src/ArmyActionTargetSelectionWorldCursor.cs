/*
 * Lets the player pick a target for an army action on the world map. Activation reads an Army and
 * the action from the parameters, asks the action for its targets, and places a destination marker
 * on each target that has a valid world position. A single cursor object sits on the army's tile
 * and turns to face whichever marker is highlighted. A left click maps the highlighted marker back
 * to a tile, runs the action on the target found there, and then leaves the cursor. Deactivation
 * or unloading the game destroys the markers and drops the army and action.
 */
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using UnityEngine;

public class ArmyActionTargetSelectionWorldCursor : WorldCursor, IWorldPlacementCursorWithCaption
{
	/// <summary>
	/// Markers created by CreateHighlights, one per target with a valid position; DestroyHighlights
	/// destroys and clears them.
	/// </summary>
	protected List<GameObject> gameObjects = new List<GameObject>();

	/// <summary>
	/// Targets from the last FillTargets call; the click handler searches them by tile, so they
	/// must match the markers on screen.
	/// </summary>
	protected List<IGameEntity> targets = new List<IGameEntity>();

	/// <summary>
	/// Passed by ref to FillTargets, so the action may swap in another list; nothing else here
	/// reads it.
	/// </summary>
	protected List<StaticString> failureFlags = new List<StaticString>();

	[Ancillary]
	protected IGameEntityRepositoryService GameEntityRepositoryService { get; private set; }

	[Ancillary]
	protected IWorldEntityMappingService WorldEntityMappingService { get; private set; }

	[Ancillary]
	protected IWorldPositionningService WorldPositionningService { get; private set; }

	string IWorldPlacementCursorWithCaption.CaptionText => "%ArmyTargetCursorCaption";

	private Army Army { get; set; }

	private IArmyActionWithTargetSelection ArmyAction { get; set; }

	private GameObject Cursor { get; set; }

	private CursorTarget HighlightedCursorTarget { get; set; }

	private WorldPosition SourcePosition { get; set; }

	public ArmyActionTargetSelectionWorldCursor()
	{
		base.IsStatic = true;
		IsAbleToBackOnLeftClick = false;
		base.AllowSelection = false;
        // The shift turns a layer index into a one-bit mask, e.g. index 9 gives 1 << 9 = 512, so
        // only that layer is selected.
        base.LayerMask = 1 << UnityEngine.LayerMask.NameToLayer(TransferUnitWorldPlacementCursor.LayerName);
	}

	protected virtual void CreateHighlights()
	{
		if (ArmyAction == null)
		{
			return;
		}
		// Only the two lists are cleared here, not gameObjects; old markers must be destroyed
		// first, as ResetHightlights does, or they pile up.
		targets.Clear();
		failureFlags.Clear();
		ArmyAction.FillTargets(Army, targets, ref failureFlags);
		if (targets.Count == 0)
		{
			return;
		}
		foreach (IGameEntity target in targets)
		{
			// A target without a valid world position gets no marker, so it can never be
			// highlighted or clicked.
			if (!(target is IGameEntityWithWorldPosition { WorldPosition: var worldPosition }) || !worldPosition.IsValid)
			{
				continue;
			}
			GameObject gameObject = WorldEntityMappingService.Instantiate(null, "TransferUnitsPlacementCursor.Destination");
			if (!(gameObject != null))
			{
				continue;
			}
			WorldPatch worldPatch = GlobalPositionningService.GetWorldPatch(worldPosition);
			// The marker is parented under the tile's patch, and then its world position is set to
			// the tile's exact 3D point; the local reset only clears leftover offset and rotation.
			gameObject.transform.parent = worldPatch.RootedTransform;
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localRotation = Quaternion.identity;
			Vector3 position = GlobalPositionningService.Get3DPosition(worldPosition);
			gameObject.transform.position = position;
			gameObjects.Add(gameObject);
		}
	}

	protected virtual void DestroyHighlights()
	{
		for (int i = 0; i < gameObjects.Count; i++)
		{
			UnityEngine.Object.Destroy(gameObjects[i]);
		}
		gameObjects.Clear();
		targets.Clear();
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
		// With no game, markers and all references are dropped, so nothing from the old game stays
		// alive.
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
			// This is an exact type match, so an instance of a subclass of Army is not picked up
			// and the cursor backs out.
			Army = parameters.FirstOrDefault((object iterator) =>
				iterator != null && iterator.GetType() == typeof(Army)) as Army;
			ArmyAction = parameters.FirstOrDefault((object iterator) =>
				iterator is IArmyActionWithTargetSelection) as IArmyActionWithTargetSelection;
		}
		// If any required piece is missing, the cursor ends at once through Back(), before any
		// marker is created.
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
		// The cursor object is created once and reused across activations; it starts hidden until
		// a target is highlighted.
		if (Cursor == null)
		{
			GameObject gameObject = WorldEntityMappingService.Instantiate(null, "TransferUnitsPlacementCursor");
			if (gameObject != null)
			{
				Cursor = gameObject;
			}
		}
		if (Cursor != null)
		{
			WorldPatch worldPatch = GlobalPositionningService.GetWorldPatch(SourcePosition);
			Cursor.transform.parent = worldPatch.RootedTransform;
			Cursor.transform.localPosition = Vector3.zero;
			Cursor.transform.localRotation = Quaternion.identity;
			Vector3 position = GlobalPositionningService.Get3DPosition(SourcePosition);
			Cursor.transform.position = position;
			Cursor.SetActive(false);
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
				IPlayerControllerRepositoryService service = GameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
				if (service != null)
				{
					// The marker's 3D position is turned back into a tile and compared with each
					// target's tile, so a marker placed on a target's tile finds that target.
					WorldPosition highlightedPosition = GlobalPositionningService.GetWorldPosition(HighlightedCursorTarget.transform.position);
					if (highlightedPosition.IsValid)
					{
						IGameEntity target = targets.FirstOrDefault((IGameEntity iterator) =>
							((IGameEntityWithWorldPosition)iterator).WorldPosition == highlightedPosition);
						if (target != null)
						{
							((ArmyAction)ArmyAction).Execute(Army, service.ActivePlayerController, out var _, null, target);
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
			// The cursor is hidden, not destroyed, so the next activation can reuse it.
			Cursor.SetActive(false);
		}
		Army = null;
		ArmyAction = null;
	}

	protected override void OnHighlightChanged(Cyrotor.Unity.View.CursorTarget[] cursorTargets, List<Cyrotor.Unity.View.CursorTarget> highlightedCursorTarget)
	{
		base.OnHighlightChanged(cursorTargets, highlightedCursorTarget);
		if (Cursor != null)
		{
			Cursor.SetActive(false);
		}
		HighlightedCursorTarget = null;
		// Only the first highlighted target counts; because the cursor was hidden just before, it
		// stays hidden when nothing is highlighted.
		for (int i = 0; i < cursorTargets.Length; i++)
		{
			if (cursorTargets[i].Highlighted)
			{
				if (Cursor != null)
				{
					Cursor.SetActive(true);
					// The cursor's forward axis is set to point from the army's tile toward the
					// highlighted marker.
					Vector3 normalized = (cursorTargets[i].transform.position - Cursor.transform.position).normalized;
					Cursor.transform.forward = normalized;
				}
				HighlightedCursorTarget = cursorTargets[i] as CursorTarget;
				break;
			}
		}
	}

	protected virtual void ResetHightlights()
	{
		// Rebuilds the markers from a fresh target list; the destroy must come first because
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
