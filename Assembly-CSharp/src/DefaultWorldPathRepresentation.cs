/*
 * Draws one world path as pooled markers and rebuilds them on each Refresh. UpdatePath walks the
 * path from start to end and replays movement costs through the pathfinding service. This gives
 * each marker a state: before the first control point, after one, or past an impassable step. It
 * places a marker on each tile past the current position and cost-many movement markers along each
 * step from the current position on. Borrowed markers are listed so Destroy can hand them all back
 * before the next draw or on Release.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using UnityEngine;
public partial class DefaultWorldPathRepresentation
{
	#region Private Enumerables
	private enum PathState
	{
		Reachable,

		Unreachable,

		Invalid
	}
	#endregion

	#region Protected Private Fields
	/// <summary>
	/// Tiles at or before this index get no tile marker, and steps leaving tiles before it get no
	/// movement markers.
	/// </summary>
	private int currentPositionIndexOnPath = 0;

	private IGlobalPositionningService globalPositionningService = null;

	/// <summary>
	/// Keeps two Refresh runs from drawing into the same marker list at once.
	/// </summary>
	private bool isRefreshing = false;

	private IPathPointProvider pathPointProvider = null;

	private IPathfindingService pathfindingService = null;

	private List<PathPointInstance> pointInstancesPool = null;

	private int pointInstancesPoolIndex = 0;

	private IVisibilityService visibilityService;

	private Color currentTurnPathPointColor = Color.white;

	private Color invalidPathPointColor = Color.red;

	private Color nextTurnsPathPointColor = Color.yellow;
	#endregion

	#region Properties
	/// <summary>
	/// True only while Release runs; during that time GetPathPointInstance returns null and Refresh
	/// quits without drawing.
	/// </summary>
	public bool IsReleasing
	{
		get;
		private set;
	}

	public WorldPath WorldPath
	{
		get;
		private set;
	}
	#endregion

	#region Constructors
	public DefaultWorldPathRepresentation(WorldPath worldPath, IPathPointProvider pathPointProvider, IGlobalPositionningService globalPositionningService, IPathfindingService pathfindingService, IVisibilityService visibilityService, int currentPositionIndexOnPath)
	{
		if (worldPath == null)
		{
			throw new ArgumentNullException("worldPath");
		}

		this.WorldPath = worldPath;
		this.pathPointProvider = pathPointProvider;
		this.globalPositionningService = globalPositionningService;
		this.pathfindingService = pathfindingService;
		this.visibilityService = visibilityService;
		this.currentPositionIndexOnPath = currentPositionIndexOnPath;
		this.currentTurnPathPointColor = this.pathPointProvider.GetCurrentTurnPathPointColor();
		this.nextTurnsPathPointColor = this.pathPointProvider.GetNextTurnsPathPointColor();
		this.invalidPathPointColor = this.pathPointProvider.GetInvalidPathPointColor();
		this.pointInstancesPool = new List<PathPointInstance>(worldPath.Length);
	}
	#endregion

	#region Public Methods
	/// <summary>
	/// A negative index (the default) keeps the stored position. The index is stored before
	/// waiting, so a run that starts after an ongoing one uses the newest value.
	/// </summary>
	public IEnumerator Refresh(int currentPositionIndex = -1)
	{
		if (currentPositionIndex >= 0)
		{
			this.currentPositionIndexOnPath = currentPositionIndex;
		}

		while (this.isRefreshing)
		{
			yield return null;
		}

		if (this.IsReleasing)
		{
			yield break;
		}

		this.isRefreshing = true;
		yield return this.UpdatePath();
		this.isRefreshing = false;
	}

	public IEnumerator Release()
	{
		this.IsReleasing = true;
		// Markers go back to the provider before the references are dropped, since Destroy needs
		// the provider.
		this.Destroy();
		this.globalPositionningService = null;
		this.pathfindingService = null;
		this.visibilityService = null;
		this.pathPointProvider = null;
		this.IsReleasing = false;
		yield break;
	}
	#endregion

	#region Protected Private Methods
	private void Destroy()
	{
		for (int i = 0; i < this.pointInstancesPool.Count; i++)
		{
			this.pathPointProvider.ReleasePathPointInstance(this.pointInstancesPool[i]);
		}

		this.pointInstancesPool.Clear();
	}

	private PathPointInstance GetPathPointInstance(PathPointInstance.PathPointType pathPointType, int variationIndex)
	{
		if (this.IsReleasing)
		{
			return null;
		}

		PathPointInstance pointInstance = this.pathPointProvider.GetPathPointInstance(pathPointType, variationIndex);
		this.pointInstancesPool.Add(pointInstance);
		return pointInstance;
	}

	private Vector3 GetPathPointPositionFromWorldPosition(WorldPosition worldPosition)
	{
		Vector3 position = this.globalPositionningService.Get3DPosition(worldPosition);
		// Tiles the path's empire has not explored are drawn at height 0; without a context or
		// empire, the terrain height is kept.
		if (this.WorldPath.PathfindingContext != null && this.WorldPath.PathfindingContext.Empire != null && !this.visibilityService.IsWorldPositionExploredFor(worldPosition, this.WorldPath.PathfindingContext.Empire))
		{
			position.y = 0f;
		}

		return position;
	}

	/// <summary>
	/// The place of a marker at the ratio of the way from the tile to the next (as an offset from the tile's marker
	/// place, across the world's seam on a cyclic world) and its orientation, facing the next tile.
	/// </summary>
	private void ComputeOffset(WorldPosition worldPosition, WorldPosition nextPosition, float ratio, out Vector3 offset, out Vector3 orientation)
	{
		Vector3[] positions = new Vector3[]
		{
			this.GetPathPointPositionFromWorldPosition(worldPosition),
			this.GetPathPointPositionFromWorldPosition(nextPosition)
		};
		this.globalPositionningService.FixCyclicInconsistencies(ref positions);
		Vector3 direction = positions[1] - positions[0];
		offset = direction * ratio;
		// Height stays in the offset so markers follow the slope, but it is dropped before the
		// rotation so they stay level. Two tiles at the same place give a zero orientation, which
		// MoveAt treats as leaving the rotation alone.
		direction.y = 0f;
		orientation = (direction == Vector3.zero) ? Vector3.zero : Quaternion.LookRotation(direction).eulerAngles;
	}

	private void MoveAt(GameObject pointGameObject, WorldPosition worldPosition, Vector3 offset, Vector3 orientation)
	{
		if (pointGameObject == null)
		{
			return;
		}

		WorldPatch newPatch = this.globalPositionningService.GetWorldPatch(worldPosition);
		// Markers are parented to the patch that holds the tile; the world position set next does
		// not depend on the parent.
		pointGameObject.transform.parent = newPatch.RootedTransform;

		#region Position
		pointGameObject.transform.position = this.GetPathPointPositionFromWorldPosition(worldPosition) + offset;
		#endregion

		#region Orientation
		if (orientation != Vector3.zero)
		{
			pointGameObject.transform.eulerAngles = orientation;
		}
		#endregion
	}

	private void SpawnPoint(PathPointInstance.PathPointType pathPointType, WorldPosition position, Vector3 offset, Vector3 orientation, DefaultWorldPathRepresentation.PathState pathState, int nextControlPointIndex)
	{
		// The variation is the zero-based number of the last control point passed, so the first
		// control point gets 0; other types ignore it, including -1 before any control point.
		PathPointInstance pointInstance = this.GetPathPointInstance(pathPointType, nextControlPointIndex - 1);

		if (pointInstance == null)
		{
			return;
		}

		// Set first so the provider won't hand this instance out again while this path holds it.
		pointInstance.Representation = this;

		this.MoveAt(pointInstance.GameObject, position, offset, orientation);

		pointInstance.GameObject.SetActive(true);

		switch (pathState)
		{
		case DefaultWorldPathRepresentation.PathState.Reachable:
			// Only RGB is replaced; the alpha of the marker's own material is kept.
			pointInstance.Material.color = new Color(this.currentTurnPathPointColor.r, this.currentTurnPathPointColor.g, this.currentTurnPathPointColor.b, pointInstance.Material.color.a);
			break;
		case DefaultWorldPathRepresentation.PathState.Unreachable:
			pointInstance.Material.color = new Color(this.nextTurnsPathPointColor.r, this.nextTurnsPathPointColor.g, this.nextTurnsPathPointColor.b, pointInstance.Material.color.a);
			break;
		case DefaultWorldPathRepresentation.PathState.Invalid:
			pointInstance.Material.color = new Color(this.invalidPathPointColor.r, this.invalidPathPointColor.g, this.invalidPathPointColor.b, pointInstance.Material.color.a);
			break;
		}
	}

	private IEnumerator UpdatePath()
	{
		// Every redraw starts from no markers; all markers are rebuilt rather than moved.
		this.Destroy();
		PathfindingContext pathfindingContext = this.WorldPath.PathfindingContext;
		if (pathfindingContext == null)
		{
			// Without a context, a fixed ground context is used so that costs can still be
			// computed.
			pathfindingContext = new PathfindingContext(GameEntityGUID.Zero, null, PathfindingMovementCapacity.Ground, 4f, 4f);
		}

		// The loop spends and refills the context's movement points, so this value is restored at
		// the end, because the context belongs to the path.
		float startMovementPoints = pathfindingContext.CurrentMovementPoints;
		int nextControlPointIndex = 0;
		bool pathInvalid = false;
		WorldPosition[] path = this.WorldPath.WorldPositions;
		int index = 0;

		for (; index < path.Length; index++)
		{
			WorldPosition worldPosition = path[index];
			DefaultWorldPathRepresentation.PathState pathState;

			// The tile's own state is taken before the control-point check below, so a
			// control-point tile keeps the state of the stretch leading to it.
			if (pathInvalid)
			{
				pathState = DefaultWorldPathRepresentation.PathState.Invalid;
			}
			else if (nextControlPointIndex > 0)
			{
				pathState = DefaultWorldPathRepresentation.PathState.Unreachable;
			}
			else
			{
				pathState = DefaultWorldPathRepresentation.PathState.Reachable;
			}

			// Matched in order, since ControlPoints[next] must equal this index. Reaching a
			// control point refills movement points and gives every later marker the next-turns
			// color unless the path is invalid.
			bool isControlPoint = nextControlPointIndex < this.WorldPath.ControlPoints.Length && this.WorldPath.ControlPoints[nextControlPointIndex] == index;
			if (isControlPoint)
			{
				nextControlPointIndex++;
				pathfindingContext.CurrentMovementPoints = pathfindingContext.MaximumMovementPoints;
			}

			if (index < path.Length - 1)
			{
				WorldPosition nextPosition = path[index + 1];
				// Costs are spent for every step, even those before the current position, so the
				// movement points are right once drawing starts.
				float transitionCost = this.pathfindingService.GetTransitionCost(worldPosition, nextPosition, pathfindingContext, PathfindingFlags.None, null);
				pathfindingContext.CurrentMovementPoints -= transitionCost;

				if (index < this.currentPositionIndexOnPath)
				{
					continue;
				}

				// An infinite cost marks the path invalid from here on: this step gets no movement
				// markers and every later marker gets the Invalid color.
				if (float.IsPositiveInfinity(transitionCost))
				{
					pathInvalid = true;
				}
				else
				{
					DefaultWorldPathRepresentation.PathState interPositionState;
					if (pathInvalid)
					{
						interPositionState = DefaultWorldPathRepresentation.PathState.Invalid;
					}
					else if (nextControlPointIndex > 0)
					{
						interPositionState = DefaultWorldPathRepresentation.PathState.Unreachable;
					}
					else
					{
						interPositionState = DefaultWorldPathRepresentation.PathState.Reachable;
					}

					// One marker per unit of cost, spaced evenly: a cost of 2 gives ratios 1/3 and
					// 2/3, while a cost under 0.5 rounds to 0 and gives none.
					int interPointCount = Mathf.RoundToInt(transitionCost);
					int interPointIndex = 0;
					while (interPointIndex < interPointCount)
					{
						float ratio = (interPointIndex + 1f) / ((float)interPointCount + 1f);
						Vector3 offset;
						Vector3 orientation;
						this.ComputeOffset(worldPosition, nextPosition, ratio, out offset, out orientation);
						this.SpawnPoint(PathPointInstance.PathPointType.MovementPoint, worldPosition, offset, orientation, interPositionState, nextControlPointIndex);

						interPointIndex++;
					}
				}
			}

			// The current tile gets no tile marker, though its outgoing step was drawn above.
			if (index <= this.currentPositionIndexOnPath)
			{
				continue;
			}

			this.SpawnPoint(isControlPoint ? PathPointInstance.PathPointType.ControlPoint : PathPointInstance.PathPointType.WorldPosition, worldPosition, Vector3.zero, Vector3.zero, pathState, nextControlPointIndex);
		}

		pathfindingContext.CurrentMovementPoints = startMovementPoints;
		yield break;
	}
	#endregion
}
