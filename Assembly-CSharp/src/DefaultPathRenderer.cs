/*
 * Draws world paths as chains of marker GameObjects and lends those markers out from one pool per
 * marker type. The first RenderPath call for a path creates a DefaultWorldPathRepresentation and
 * files it by path. Each later render or position change runs that representation's Refresh as a
 * coroutine, and RemovePath or Clear runs its Release. Representations borrow and return markers
 * through the IPathPointProvider methods, where an instance counts as free while its
 * Representation is null. BindServices must finish before use, since it builds the pools and
 * gathers the services every representation receives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;
public class DefaultPathRenderer : WorldViewTechniqueAncillary, IService, IPathRendererService, IPathPointProvider
{
	#region Editor Inspector Fields
	public GameObject[] ControlPointPrefabs;

	public GameObject MovementPointPrefab;

	public GameObject PathPointPrefab;
	#endregion

	#region Other fields

	public Color CurrentTurnPathPointColor = Color.white;

	public Color NextTurnsPathPointColor = Color.yellow;

	public Color InvalidPathPointColor = Color.red;

	private IGlobalPositionningService globalPositionningService;

	private IPathfindingService pathfindingService;

	private IVisibilityService visibilityService;

	/// <summary>
	/// Holds at most one representation per path: RenderPath adds entries, while RemovePath and
	/// Clear remove them.
	/// </summary>
	private Dictionary<WorldPath, DefaultWorldPathRepresentation> renderingPath = new Dictionary<WorldPath, DefaultWorldPathRepresentation>();

	/// <summary>
	/// Indexed by (int)PathPointType, whose three members are 0, 1 and 2; instances stay pooled and
	/// are reused until Unload destroys them.
	/// </summary>
	private List<PathPointInstance>[] pathPointInstancesPoolByType;
	#endregion

	#region IServiceInterface
	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		yield return this.BindService<IGlobalPositionningService>(serviceContainer, delegate(IGlobalPositionningService service)
		{
			this.globalPositionningService = service;
		});
		int pathPointTypeCount = Enum.GetValues(typeof(PathPointInstance.PathPointType)).Length;
		this.pathPointInstancesPoolByType = new List<PathPointInstance>[pathPointTypeCount];
		int i = 0;
		while (i < this.pathPointInstancesPoolByType.Length)
		{
			this.pathPointInstancesPoolByType[i] = new List<PathPointInstance>();
			i++;
		}

		IGameService gameService = Services.GetService<IGameService>();

		this.pathfindingService = gameService.Game.Services.GetService<IPathfindingService>();

		this.visibilityService = gameService.Game.Services.GetService<IVisibilityService>();

		// Registered only after the pools exist, so marker requests made through the service find
		// them ready.
		serviceContainer.AddService<IPathRendererService>(this);
	}

	public override void Unload()
	{
		base.Unload();
		this.Clear();
		for (int i = 0; i < this.pathPointInstancesPoolByType.Length; i++)
		{
			List<PathPointInstance> pool = this.pathPointInstancesPoolByType[i];
			for (int j = 0; j < pool.Count; j++)
			{
				PathPointInstance pointInstance = pool[j];
				UnityEngine.Object.Destroy(pointInstance.GameObject);
			}

			pool.Clear();
		}

		this.globalPositionningService = null;
		this.pathfindingService = null;
		this.visibilityService = null;
	}
	#endregion

	#region IPathPointProvider
	public Color GetCurrentTurnPathPointColor()
	{
		return this.CurrentTurnPathPointColor;
	}

	public Color GetInvalidPathPointColor()
	{
		return this.InvalidPathPointColor;
	}

	public Color GetNextTurnsPathPointColor()
	{
		return this.NextTurnsPathPointColor;
	}

	/// <summary>
	/// Returns the first pooled instance of the type whose Representation is null, and for control
	/// points the variation must match too, since each variation has its own prefab. Otherwise it
	/// instantiates a new one and pools it. The caller must set Representation at once, as
	/// SpawnPoint does, or the same instance is returned again.
	/// </summary>
	public PathPointInstance GetPathPointInstance(PathPointInstance.PathPointType pathPointType, int variationIndex = 0)
	{
		List<PathPointInstance> pool = this.pathPointInstancesPoolByType[(int)pathPointType];
		for (int i = 0; i < pool.Count; i++)
		{
			PathPointInstance pointInstance = pool[i];
			if (pointInstance.Representation == null && (pathPointType != PathPointInstance.PathPointType.ControlPoint || pointInstance.VariationIndex == variationIndex))
			{
				return pointInstance;
			}
		}

		PathPointInstance pathPointInstance = null;
		switch (pathPointType)
		{
		case PathPointInstance.PathPointType.MovementPoint:
			pathPointInstance = new PathPointInstance(PathPointInstance.PathPointType.MovementPoint, UnityEngine.Object.Instantiate(this.MovementPointPrefab) as GameObject, 0);
			break;
		case PathPointInstance.PathPointType.WorldPosition:
			pathPointInstance = new PathPointInstance(PathPointInstance.PathPointType.WorldPosition, UnityEngine.Object.Instantiate(this.PathPointPrefab) as GameObject, 0);
			break;
		case PathPointInstance.PathPointType.ControlPoint:
			// The prefab index is clamped but the requested index is kept: with three prefabs, a
			// request for 5 uses prefab 2, and that instance is reused only for later requests of
			// 5.
			GameObject controlPointPrefab = this.ControlPointPrefabs[Mathf.Clamp(variationIndex, 0, this.ControlPointPrefabs.Length - 1)];
			pathPointInstance = new PathPointInstance(PathPointInstance.PathPointType.ControlPoint, UnityEngine.Object.Instantiate(controlPointPrefab) as GameObject, variationIndex);
			break;
		}

		pool.Add(pathPointInstance);
		return pathPointInstance;
	}

	/// <summary>
	/// Clearing Representation is what frees the instance for reuse; the object itself stays in the
	/// pool.
	/// </summary>
	public void ReleasePathPointInstance(PathPointInstance pathPointInstance)
	{
		pathPointInstance.GameObject.SetActive(false);
		pathPointInstance.Representation = null;
	}
	#endregion

	#region IPathRendererService
	public void Clear()
	{
		foreach (KeyValuePair<WorldPath, DefaultWorldPathRepresentation> item in this.renderingPath)
		{
			// Each Release runs as its own coroutine, with errors logged by the handler; the
			// dictionary is emptied only after the loop, since it can't change during foreach.
			UnityCoroutine.StartCoroutine(this, item.Value.Release(), WorldPathRepresentation_Release_ExceptionHandler);
		}

		this.renderingPath.Clear();
	}

	public void RefreshCurrentPosition(WorldPath worldPath, WorldPosition currentPositionOnPath)
	{
		DefaultWorldPathRepresentation worldPathRepresentation;
		if (this.renderingPath.TryGetValue(worldPath, out worldPathRepresentation))
		{
			// Only paths already rendered are refreshed; the index goes to Refresh, which stores
			// it.
			int currentPosition = this.GetCurrentPosition(worldPath, currentPositionOnPath);
			UnityCoroutine.StartCoroutine(this, worldPathRepresentation.Refresh(currentPosition), WorldPathRepresentation_Refresh_ExceptionHandler);
		}
	}

	public void RemovePath(WorldPath worldPath)
	{
		DefaultWorldPathRepresentation worldPathRepresentation;
		if (this.renderingPath.TryGetValue(worldPath, out worldPathRepresentation))
		{
			this.renderingPath.Remove(worldPath);
			UnityCoroutine.StartCoroutine(this, worldPathRepresentation.Release(), WorldPathRepresentation_Release_ExceptionHandler);
		}
	}

	public void RenderPath(WorldPath worldPath, WorldPosition currentPositionOnPath)
	{
		if (worldPath == null)
		{
			return;
		}

		// The position argument is used only when the path is first seen. For a known path Refresh
		// gets no index and keeps the stored one, so RefreshCurrentPosition is what moves an
		// existing path's start.
		if (!this.renderingPath.ContainsKey(worldPath))
		{
			int currentPositionIndex = this.GetCurrentPosition(worldPath, currentPositionOnPath);
			DefaultWorldPathRepresentation worldPathRepresentation = new DefaultWorldPathRepresentation(worldPath, this, this.globalPositionningService, this.pathfindingService, this.visibilityService, currentPositionIndex);
			this.renderingPath.Add(worldPath, worldPathRepresentation);
		}

		UnityCoroutine.StartCoroutine(this, this.renderingPath[worldPath].Refresh(), WorldPathRepresentation_Refresh_ExceptionHandler);
	}
	#endregion

	#region Private Methods
	/// <summary>
	/// Returns the index of the first equal entry, or 0 when anything is missing or invalid or the
	/// position isn't on the path: with positions A, B, C, position B gives 1 and D gives 0, so
	/// drawing starts at the path's beginning.
	/// </summary>
	private int GetCurrentPosition(WorldPath worldPath, WorldPosition worldPosition)
	{
		if (worldPath == null || worldPath.WorldPositions == null || !worldPosition.IsValid)
		{
			return 0;
		}

		for (int i = 0; i < worldPath.WorldPositions.Length; i++)
		{
			if (worldPath.WorldPositions[i] == worldPosition)
			{
				return i;
			}
		}

		return 0;
	}

	private void WorldPathRepresentation_Refresh_ExceptionHandler(object sender, CoroutineExceptionEventArgs e)
	{
		Cyrotor.Diagnostics.Diagnostics.LogError("{0}", e.Exception);
	}

	private void WorldPathRepresentation_Release_ExceptionHandler(object sender, CoroutineExceptionEventArgs e)
	{
		Cyrotor.Diagnostics.Diagnostics.LogError("{0}", e.Exception);
	}
	#endregion
}
