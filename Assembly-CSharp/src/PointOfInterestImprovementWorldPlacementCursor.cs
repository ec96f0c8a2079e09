/*
 * Placement cursor for queuing a point-of-interest improvement in a city. CreateHighlights puts a
 * ghost on each point of interest in the city's region that matches the improvement's template
 * name, has no improvement yet, is explored by the city's empire (or has an invalid position), and
 * has no pending construction there. InitializeInterpreterContext registers the template's
 * properties in the interpreter context used when the ghost and cursor prefabs are instantiated. A
 * separate cursor object attaches to the first highlighted target. A left click posts an
 * OrderQueueConstruction at that target's world position and goes back; a click with nothing
 * highlighted only goes back.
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

public class PointOfInterestImprovementWorldPlacementCursor : WorldPlacementCursor, IWorldPlacementCursorWithCaption
{
	/// <summary>
	/// Loaded on the first context initialization and kept for later activations.
	/// </summary>
	private IDatabase<PointOfInterestTemplate> pointOfInterestTemplateDatabase;

	/// <summary>
	/// Created on activation and hidden until a target is highlighted, then parented to that
	/// target.
	/// </summary>
	private GameObject Cursor { get; set; }

	private CursorTarget HighlightedCursorTarget { get; set; }

	string IWorldPlacementCursorWithCaption.CaptionText
	{
		get
		{
			return "%PointOfInterestImprovementCursorCaption";
		}
	}

	public PointOfInterestImprovementWorldPlacementCursor()
	{
		// Left clicks are handled in OnCursorClick, which calls Back itself.
		this.IsAbleToBackOnLeftClick = false;
	}

	protected override void CreateHighlights()
	{
		base.CreateHighlights();
		PointOfInterest[] pointOfInterests = this.City.Region.PointOfInterests;
		Game game = GameService.Game as Game;
		IVisibilityService visibilityService = game.GetService<IVisibilityService>();
		for (int i = 0; i < pointOfInterests.Length; i++)
		{
			PointOfInterest pointOfInterest = pointOfInterests[i];
			// The flag first holds the template match. It is then reused to mean a pending
			// construction already exists at this point.
			bool flag = pointOfInterest.PointOfInterestDefinition.PointOfInterestTemplate.Name == (base.ConstructibleElement as PointOfInterestImprovementDefinition).PointOfInterestTemplateName;
			if (flag)
			{
				if (pointOfInterest.PointOfInterestImprovement == null)
				{
					// An invalid position skips the exploration check and still gets a ghost.
					if (!pointOfInterest.WorldPosition.IsValid || visibilityService.IsWorldPositionExploredFor(pointOfInterest.WorldPosition, this.City.Empire))
					{
						if (this.ConstructionQueue != null)
						{
							IEnumerable<Construction> pendingConstructions = this.ConstructionQueue.PendingConstructions;
							// True when any queued construction sits on this point's position. A
							// ghost is created only when none does, or when there is no queue.
							flag = pendingConstructions.Any((Construction construction) => construction.WorldPosition == pointOfInterest.WorldPosition);
						}
						if (this.ConstructionQueue == null || !flag)
						{
							GameObject ghost = WorldEntityMappingService.Instantiate(pointOfInterest, "PlacementCursor.Ghost", base.InterpreterContext);
							if (ghost != null)
							{
								WorldPatch worldPatch = this.GlobalPositionningService.GetWorldPatch(pointOfInterest.WorldPosition);
								// The ghost is parented to the patch's rooted transform first,
								// then moved to the tile's 3D position, so it sits on the tile
								// while following the patch.
								ghost.transform.parent = worldPatch.RootedTransform;
								ghost.transform.localPosition = Vector3.zero;
								ghost.transform.localRotation = Quaternion.identity;
								Vector3 position = this.GlobalPositionningService.Get3DPosition(pointOfInterest.WorldPosition);
								ghost.transform.position = position;
								this.gameObjects.Add(ghost);
							}
						}
					}
				}
			}
		}
	}

	protected override void InitializeInterpreterContext()
	{
		base.InitializeInterpreterContext();
		if (this.pointOfInterestTemplateDatabase == null)
		{
			this.pointOfInterestTemplateDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<PointOfInterestTemplate>(false);
		}
		PointOfInterestTemplate pointOfInterestTemplate;
		// If the template is missing, no properties are registered and no error is raised.
		if (this.pointOfInterestTemplateDatabase.TryGetValue((base.ConstructibleElement as PointOfInterestImprovementDefinition).PointOfInterestTemplateName, out pointOfInterestTemplate))
		{
			foreach (KeyValuePair<StaticString, string> property in pointOfInterestTemplate.Properties)
			{
				base.InterpreterContext.Register(property.Key, property.Value);
			}
		}
	}

	protected override void OnCursorActivate(params object[] parameters)
	{
		base.OnCursorActivate(parameters);
		// For any other constructible, base activation still runs but no cursor object is made.
		if (!(base.ConstructibleElement is PointOfInterestImprovementDefinition))
		{
			return;
		}
		if (this.Cursor != null)
		{
			// Destroyed first, so repeated activation keeps a single cursor object.
			UnityEngine.Object.Destroy(this.Cursor);
		}
		GameObject cursorObject = WorldEntityMappingService.Instantiate(null, "PlacementCursor", base.InterpreterContext);
		if (cursorObject != null)
		{
			this.Cursor = cursorObject;
			if (this.Cursor != null)
			{
				this.Cursor.SetActive(false);
			}
		}
	}

	protected override void OnCursorClick(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorClick(mouseButton, cursorTargets);
		switch (mouseButton)
		{
		case MouseButton.Left:
			if (this.HighlightedCursorTarget != null)
			{
				IPlayerControllerRepositoryService playerControllerRepositoryService = GameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
				if (playerControllerRepositoryService != null)
				{
					// The position is taken from the highlighted target's transform, not from the
					// cursor.
					WorldPosition worldPosition = this.GlobalPositionningService.GetWorldPosition(this.HighlightedCursorTarget.transform.position);
					Game game = GameService.Game as Game;
					IVisibilityService visibilityService = game.GetService<IVisibilityService>();
					// A valid but unexplored position exits without posting an order or calling
					// Back, so the cursor stays active.
					if (worldPosition.IsValid && !visibilityService.IsWorldPositionExploredFor(worldPosition, this.City.Empire))
					{
						break;
					}
					OrderQueueConstruction order = new OrderQueueConstruction(this.City.Empire.Index, this.City.GUID, (DepartmentOfIndustry.ConstructibleElement)base.ConstructibleElement, worldPosition, string.Empty);
					playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
				}
				// Back runs after posting, and also when no repository service was found.
				base.Back();
			}
			else
			{
				base.Back();
			}
			break;
		}
	}

	protected override void OnCursorDeactivate()
	{
		base.OnCursorDeactivate();
		this.HighlightedCursorTarget = null;
		if (this.Cursor != null)
		{
			this.Cursor.transform.parent = null;
			this.Cursor.SetActive(false);
		}
	}

	protected override void OnHighlightChanged(Cyrotor.Unity.View.CursorTarget[] cursorTargets, List<Cyrotor.Unity.View.CursorTarget> highlightedCursorTarget)
	{
		base.OnHighlightChanged(cursorTargets, highlightedCursorTarget);
		// The cursor is hidden and the target cleared first, so a frame with nothing highlighted
		// leaves nothing selected.
		if (this.Cursor != null)
		{
			this.Cursor.transform.parent = null;
			this.Cursor.SetActive(false);
		}
		this.HighlightedCursorTarget = null;
		// Scans all cursor targets for the Highlighted flag, not the highlighted list, and stops
		// at the first one found.
		for (int i = 0; i < cursorTargets.Length; i++)
		{
			if (cursorTargets[i].Highlighted)
			{
				if (this.Cursor != null)
				{
					this.Cursor.SetActive(true);
					this.Cursor.transform.parent = cursorTargets[i].transform;
					this.Cursor.transform.localPosition = Vector3.zero;
				}
				// The cast yields null for a target of another type, and a left click then only
				// goes back.
				this.HighlightedCursorTarget = cursorTargets[i] as CursorTarget;
				break;
			}
		}
	}
}
