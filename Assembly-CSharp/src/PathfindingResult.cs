/*
 * Holds a map route in two parts that run from start to goal: tiles already expanded, then a queue
 * of coarse transitions still to expand. Refine moves the front transition into the tile list,
 * searching inside its cluster when needed. Readers that need tiles (the complete path, its
 * length, the per-turn split) refine only as far as they read. GetCost prices both parts, and
 * ComputeControlPoints spends the context's movement points along the tiles to find where each
 * turn ends, then restores those points.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Diagnostics;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System.Collections;
using System.Linq;
using System.Text;

[Tag("Pathfinding")]
public class PathfindingResult : IDisposable
{
	/// <summary>
	/// Stays null when the result is built from a tile array; that constructor leaves the queue
	/// empty, so Refine, which needs it, is never reached.
	/// </summary>
	private HierarchicalPathfindingAStar hierarchicalPathfinding;

	/// <summary>
	/// Unexpanded transitions in route order; Refine always takes the front one.
	/// </summary>
	private List<Transition> path;

	private IPathfindingService pathfindingService;

	/// <summary>
	/// Expanded tiles; they form the beginning of the route, and the queued transitions continue
	/// it.
	/// </summary>
	private List<WorldPosition> refinedPath;

	/// <summary>
	/// Reading this expands the whole route first, so it may run cluster searches and changes
	/// internal state.
	/// </summary>
	public int CompletPathLength
	{
		get
		{
			while (this.path.Count > 0)
			{
				this.Refine();
			}
			return this.refinedPath.Count;
		}
	}

	public WorldPosition Goal
	{
		get
		{
			if (this.path.Count > 0)
			{
				return this.path[this.path.Count - 1].End;
			}
			if (this.refinedPath.Count > 0)
			{
				return this.refinedPath[this.refinedPath.Count - 1];
			}
			return new WorldPosition(-1, -1);
		}
	}

	public PathfindingContext PathfindingContext { get; private set; }

	public WorldPosition Start
	{
		get
		{
			if (this.refinedPath.Count > 0)
			{
				return this.refinedPath[0];
			}
			if (this.path.Count > 0)
			{
				return this.path[0].Start;
			}
			return new WorldPosition(-1, -1);
		}
	}

	public PathfindingFlags Flags { get; set; }

	public PathfindingResult(World world, WorldPosition[] path, IPathfindingContextProvider pathfindingContextProvider, PathfindingFlags flags = PathfindingFlags.None)
	{
		if (world == null)
		{
			throw new ArgumentNullException("world");
		}
		if (pathfindingContextProvider == null)
		{
			throw new ArgumentNullException("pathfindingContextProvider");
		}
		if (path == null)
		{
			throw new ArgumentNullException("path");
		}
		if (path.Length <= 1)
		{
			throw new ArgumentException("Invalid path argument : the path must have 2 or more worldPosition to be a valid path.", "path");
		}

		PathfindingContext = pathfindingContextProvider.Context;
		this.path = new List<Transition>();
		this.refinedPath = new List<WorldPosition>();
		Cyrotor.Unity.Framework.IServiceProvider serviceProvider = Services.GetService<IGameService>().Game.Services;
		this.pathfindingService = serviceProvider.GetService<IPathfindingService>();
		this.refinedPath.AddRange(path);
		this.Flags = flags;
	}

	public PathfindingResult(World world, HierarchicalPathfindingAStar hierarchicalPathfinding, PathFindingNode startNode, PathFindingNode goalNode, IPathfindingContextProvider pathfindingContextProvider, PathfindingFlags flags = PathfindingFlags.None)
	{
		if (world == null)
		{
			throw new ArgumentNullException("startNode");
		}
		if (hierarchicalPathfinding == null)
		{
			throw new ArgumentNullException("startNode");
		}
		if (startNode == null)
		{
			throw new ArgumentNullException("startNode");
		}
		if (goalNode == null)
		{
			throw new ArgumentNullException("goalNode");
		}
		if (pathfindingContextProvider == null)
		{
			throw new ArgumentNullException("pathfindingContextProvider");
		}

		PathfindingContext = pathfindingContextProvider.Context;
		this.hierarchicalPathfinding = hierarchicalPathfinding;
		this.path = new List<Transition>();
		this.refinedPath = new List<WorldPosition>();
		Cyrotor.Unity.Framework.IServiceProvider serviceProvider = Services.GetService<IGameService>().Game.Services;
		this.pathfindingService = serviceProvider.GetService<IPathfindingService>();
		BuildPath(startNode, goalNode);
		this.Flags = flags;
	}

	~PathfindingResult()
	{
	}

	public void Dispose()
	{
	}

	/// <summary>
	/// Adds tile-by-tile costs over the expanded part to each queued transition's stored weight:
	/// tiles A,B,C costing 1 and 2 plus one transition weighing 5 give 8. Here tile costs are asked
	/// for without Flags.
	/// </summary>
	public float GetCost()
	{
		if (refinedPath == null && path == null)
		{
			return 0.0f;
		}

		float cost = 0.0f;
		for (int i = 0; i < refinedPath.Count - 1; i++)
		{
			cost += pathfindingService.GetTransitionCost(refinedPath[i], refinedPath[i + 1], PathfindingContext);
		}

		for (int i = 0; i < path.Count; i++)
		{
			cost += path[i].Weigth;
		}

		return cost;
	}

	/// <summary>
	/// Being an iterator, this expands the route when enumeration starts, not when it is called.
	/// </summary>
	public IEnumerable<WorldPosition> GetCompletePath()
	{
		while (this.path.Count > 0)
		{
			this.Refine();
		}

		int i = 0;
		while (i < this.refinedPath.Count)
		{
			yield return this.refinedPath[i];
			i++;
		}
		yield break;
	}

	/// <summary>
	/// One turn that both starts and ends with wantedCost points; the stop indices are dropped.
	/// </summary>
	public void ComputeControlPoints(float wantedCost, out WorldPosition[] worldPositions)
	{
		ushort[] controlPoints;
		this.ComputeControlPoints(1, wantedCost, wantedCost, out worldPositions, out controlPoints);
	}

	/// <summary>
	/// A step is taken while points are above zero, so a turn's last step may overdraw them. Each
	/// stoppable tile reached becomes the turn's fallback stop. When points run out or the next
	/// step is impassable, the walk adds that stop's index, drops the tiles after it, and restarts
	/// with maxMovementPoint.
	/// </summary>
	public void ComputeControlPoints(int numberOfTurns, float startMovementPoint, float maxMovementPoint, out WorldPosition[] worldPositions, out ushort[] controlPoints)
	{
		List<ushort> newControlPoints = new List<ushort>();
		List<WorldPosition> newWorldPositions = new List<WorldPosition>();
		if(refinedPath.Count > 0)
		{
			newWorldPositions.Add(this.refinedPath[0]);
		}
		else if(path.Count > 0)
		{
			newWorldPositions.Add(this.path[0].Start);
		}
		else
		{
			worldPositions = newWorldPositions.ToArray();
			controlPoints = newControlPoints.ToArray();
			return;
		}
		// Example, tiles A,B,C,D all stoppable, each step costing 2, start and max 3: B leaves 1
		// and C leaves -1, so turn one ends at index 2. D leaves 1 at the last tile, which adds no
		// stop because points remain. Result: stops {2}, tiles A,B,C,D.
		int currentTurn = 0;
		PathfindingContext.CurrentMovementPoints = startMovementPoint;
		int currentIndex = 0;
		int buildLimitIndex = 0;
		float buildLimitCost = startMovementPoint;
		while(currentTurn < numberOfTurns)
		{
			// At the last expanded tile or past it: expand one more transition and retry this
			// index, or stop when none remain.
			if(currentIndex > refinedPath.Count - 1 || (currentIndex == refinedPath.Count - 1 && path.Count > 0))
			{
				if(path.Count > 0)
				{
					Refine();
					continue;
				}
				else
				{
					break;
				}
			}
			else if(currentIndex == refinedPath.Count - 1)
			{
				// Reaching the goal with no points left ends a turn there.
				if(this.PathfindingContext.CurrentMovementPoints <= 0)
				{
					newControlPoints.Add((ushort)currentIndex);
					currentTurn++;
				}
				break;
			}
			WorldPosition start = refinedPath[currentIndex];
			WorldPosition end = refinedPath[currentIndex + 1];
			float cost = this.pathfindingService.GetTransitionCost(start, end, this.PathfindingContext, this.Flags);
			if(PathfindingContext.CurrentMovementPoints > 0 && !float.IsPositiveInfinity(cost))
			{
				newWorldPositions.Add(end);
				PathfindingContext.CurrentMovementPoints -= cost;
				// Only stoppable tiles can end a turn; buildLimitCost keeps the points left on
				// arriving.
				if(pathfindingService.IsTileStopable(end, PathfindingContext, this.Flags))
				{
					buildLimitIndex = currentIndex + 1;
					buildLimitCost = PathfindingContext.CurrentMovementPoints;
				}
				currentIndex++;
			}
			else
			{
				newControlPoints.Add((ushort)buildLimitIndex);
				currentTurn++;
				PathfindingContext.CurrentMovementPoints = maxMovementPoint;
				// The list holds indices 0 to currentIndex here, so each removal takes its last
				// entry until the stop is the last tile.
				for(; currentIndex > buildLimitIndex; currentIndex--)
				{
					newWorldPositions.RemoveAt(currentIndex);
				}
				// A stop still holding a full turn's points means nothing was spent since the last
				// reset, so another turn would end at the same place.
				if(buildLimitCost >= PathfindingContext.CurrentMovementPoints)
				{
					break;
				}
				buildLimitCost = PathfindingContext.CurrentMovementPoints;
			}
		}
		worldPositions = newWorldPositions.ToArray();
		controlPoints = newControlPoints.ToArray();
		// The context is shared with the cost and stop queries, so its points are put back.
		PathfindingContext.CurrentMovementPoints = startMovementPoint;
	}

	/// <summary>
	/// Only expanded tiles are listed.
	/// </summary>
	public override string ToString()
	{
		StringBuilder builder = new StringBuilder();
		builder.Append("Path: ");
		foreach (var p in this.refinedPath)
		{
			builder.Append(p);
			builder.Append(",");
		}
		return builder.ToString();
	}

	/// <summary>
	/// Follows Previous links back from the goal and puts the edge from each node to its successor
	/// at the front, so the transitions end up in start-to-goal order. A step with no matching edge
	/// adds nothing, and a missing link ends the walk early.
	/// </summary>
	private void BuildPath(PathFindingNode startNode, PathFindingNode goalNode)
	{
		PathFindingNode currentNode = goalNode;
		PathFindingNode previousNode = goalNode;
		while (previousNode != startNode)
		{
			if (currentNode.Previous != null)
			{
				currentNode = currentNode.Previous as PathFindingNode;
				List<PathFindingEdge> edges = currentNode.Edges;
				for (int i = 0; i < edges.Count; i++)
				{
					if (edges[i].Destination == previousNode)
					{
						this.path.Insert(0, new Transition(currentNode.Position, previousNode.Position, edges[i].Level, edges[i].Type, edges[i].Weigth));
						break;
					}
				}
				previousNode = currentNode;
			}
			else
			{
				return;
			}
		}
	}

	private void Refine()
	{
		if (this.hierarchicalPathfinding == null)
		{
			throw new Exception("HPAStar is not initialized.");
		}
		if (this.path.Count == 0)
		{
			return;
		}
		Transition transition = this.path[0];
		// An intra edge crosses a cluster, so it is expanded by a search inside that cluster at
		// the edge's level.
		if (transition.Type == PathFindingEdge.EdgeType.Intra)
		{
			Cluster cluster = hierarchicalPathfinding.FindCluster(transition.Start, this.path[0].Level);
			if (cluster == null)
			{
				this.refinedPath.Add(transition.Start);
				this.path.Clear();
				return;
			}
			PathfindingResult result = hierarchicalPathfinding.FindPathInCluster(cluster, transition.Start, transition.End, this.PathfindingContext);
			if (result.path.Count > 1)
			{
				this.path.RemoveAt(0);
				this.path.InsertRange(0, result.path);
				return;
			}
			// The last tile is left out: the next transition supplies the tile it starts from, and
			// the final transition adds its End below.
			for (int i = 0; i < result.refinedPath.Count - 1; i++)
			{
				this.refinedPath.Add(result.refinedPath[i]);
			}
		}
		else if (transition.Type == PathFindingEdge.EdgeType.Inter)
		{
			// An inter edge is one step between clusters, so only its Start is added.
			if(this.pathfindingService.GetTransitionCost(transition.Start, transition.End, this.PathfindingContext) == float.PositiveInfinity)
			{
				this.refinedPath.Add(transition.Start);
				this.path.Clear();
				return;
			}
			this.refinedPath.Add(transition.Start);
		}
		// The final transition has no successor to supply its End.
		if (path.Count == 1)
		{
			this.refinedPath.Add(transition.End);
		}
		this.path.RemoveAt(0);
	}

	/// <summary>
	/// Level picks the cluster searched when an intra step is expanded; Weigth prices the step in
	/// GetCost until then.
	/// </summary>
	private struct Transition
	{
		public WorldPosition Start;

		public WorldPosition End;

		public byte Level;

		public PathFindingEdge.EdgeType Type;

		public float Weigth;

		public Transition(WorldPosition start, WorldPosition end, byte level, PathFindingEdge.EdgeType edgeType, float weigth)
		{
			this.Start = start;
			this.End = end;
			this.Level = level;
			this.Type = edgeType;
			this.Weigth = weigth;
		}
	}

}
