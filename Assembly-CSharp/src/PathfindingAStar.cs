/*
 * Searches the world's tile grid for paths using a per-tile Node table that Load builds, so Load
 * must run before either search; the constructor only sizes the open heap and path cache and
 * fetches the pathfinding service. FindPath closes tiles in order of cost plus a 1.3-weighted
 * distance to the goal until a stop predicate accepts one, while FindLocation has no goal and uses
 * cost alone. Both share the table and heap, tell current from stale node data by a request id
 * byte, ask the service for transition costs and stopable tiles, and hand the Previous chain to
 * BuildWorldPath. Load also labels connected ground regions for
 * GetGroundCapacityConnectivityGraphIndex.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;
using Diagnostics = Cyrotor.Diagnostics;
[Diagnostics.TagAttribute("Pathfinding")]
public class PathfindingAStar
{
	/// <summary>
	/// Search record for one tile, allocated by Load and reused across searches; CompareTo orders
	/// nodes by Score for the open heap.
	/// </summary>
	public class Node : IComparable<Node>
	{
		public enum NodeEvaluationState : byte
		{
			None,
			Open,
			Close
		}
		/// <summary>
		/// Movement points left on arrival along the best path so far; refilled to the maximum when
		/// they reach zero on a stopable tile.
		/// </summary>
		public float CurrentMovementPoints;
		/// <summary>
		/// Summed step cost from the start tile; Score is this plus the heuristic in FindPath, and
		/// this alone in FindLocation.
		/// </summary>
		public float Dist;
		public WorldPosition Position;
		public Node Previous;
		public float Score;
		/// <summary>
		/// Id of the search that last wrote this node. 255 means unset and is never a live id,
		/// because live ids run from 0 to 254.
		/// </summary>
		public byte PathfindingRequestId;
		/// <summary>
		/// Close marks a node already expanded in the search named by PathfindingRequestId.
		/// </summary>
		public Node.NodeEvaluationState State;
		public Node(WorldPosition position)
		{
			this.CurrentMovementPoints = 0f;
			this.Dist = float.PositiveInfinity;
			this.Score = float.PositiveInfinity;
			this.Previous = null;
			this.PathfindingRequestId = 255;
			this.Position = position;
			this.State = PathfindingAStar.Node.NodeEvaluationState.None;
		}
		/// <summary>
		/// Returns the node to its freshly constructed state while keeping its position.
		/// </summary>
		public void ResetAStarCache()
		{
			this.CurrentMovementPoints = 0f;
			this.Dist = float.PositiveInfinity;
			this.Score = float.PositiveInfinity;
			this.Previous = null;
			this.PathfindingRequestId = 255;
			this.State = PathfindingAStar.Node.NodeEvaluationState.None;
		}
		public int CompareTo(PathfindingAStar.Node other)
		{
			return this.Score.CompareTo(other.Score);
		}
	}
	/// <summary>
	/// Called on each tile as it is closed; true ends the search with a path to that tile.
	/// FindLocation passes WorldPosition.Invalid as the goal.
	/// </summary>
	public delegate bool StopPredicate(WorldPosition start, WorldPosition goal, PathfindingContext pathfindingContext, WorldPosition evaluatedPosition, PathfindingFlags flags);
	private const float HeuristicFactor = 1.3f;
	private BinaryHeap<PathfindingAStar.Node> openSet;
	private PathfindingAStar.Node[,] astar;
	private IPathfindingService pathfindingService;
	private World world;
	private List<WorldPosition> pathBuildingCache;
	/// <summary>
	/// Starts at 255, so the first search wraps to 0 and wipes the table.
	/// </summary>
	private byte pathfindingRequestId = 255;
	private ushort[,] groundCapacityConnectivityGraph;
	/// <summary>
	/// Throws on a null world; the node table stays unbuilt until Load.
	/// </summary>
	public PathfindingAStar(World world)
	{
		if (world == null)
		{
			throw new ArgumentNullException("world");
		}
		this.world = world;
		int capacity = world.WorldParameters.Columns * world.WorldParameters.Rows;
		this.openSet = new BinaryHeap<PathfindingAStar.Node>(capacity);
		this.pathBuildingCache = new List<WorldPosition>((int)world.WorldParameters.Columns);
		IGameService service = Services.GetService<IGameService>();
		this.pathfindingService = service.Game.Services.GetService<IPathfindingService>();
	}
	/// <summary>
	/// Cost-only search from start with no heuristic, so tiles close in order of summed cost and
	/// the first one the predicate accepts is returned as a path. Returns null for a null
	/// predicate, or when nothing inside searchZone matches. It also returns null when the match is
	/// the start tile itself, since BuildWorldPath needs two positions.
	/// </summary>
	public PathfindingResult FindLocation(WorldPosition start, PathfindingContext pathfindingContext, PathfindingAStar.StopPredicate stopPredicate, IPathfindingArea searchZone = null, PathfindingFlags flags = (PathfindingFlags)0)
	{
		if (stopPredicate == null)
		{
			return null;
		}
		// Advances the request id. From 254, or from the initial 255, it wraps to 0 and every
		// node's distance, score, link and id are cleared, so old ids cannot collide with new
		// ones.
		if (this.pathfindingRequestId + 1 < 255)
		{
			this.pathfindingRequestId += 1;
		}
		else
		{
			this.pathfindingRequestId = 0;
			for (short i = 0; i < (short)this.astar.GetLength(0); i += 1)
			{
				for (short j = 0; j < (short)this.astar.GetLength(1); j += 1)
				{
					PathfindingAStar.Node node = this.astar[(int)i, (int)j];
					node.Dist = float.PositiveInfinity;
					node.Score = float.PositiveInfinity;
					node.Previous = null;
					node.PathfindingRequestId = 255;
				}
			}
		}
		this.openSet.Clear();
		PathfindingAStar.Node startNode = this.astar[(int)start.Row, (int)start.Column];
		// A non-positive current budget is treated as a fresh turn, so the start gets the maximum.
		startNode.CurrentMovementPoints = ((pathfindingContext.CurrentMovementPoints <= 0f) ? pathfindingContext.MaximumMovementPoints : pathfindingContext.CurrentMovementPoints);
		startNode.Dist = 0f;
		startNode.Previous = null;
		startNode.PathfindingRequestId = this.pathfindingRequestId;
		startNode.Score = startNode.Dist;
		startNode.State = PathfindingAStar.Node.NodeEvaluationState.Open;
		this.openSet.Add(startNode);
		PathfindingResult result = null;
		while (this.openSet.Count > 0)
		{
			PathfindingAStar.Node currentNode = this.openSet.Remove();
			// An improved node is pushed again rather than re-ordered, so stale copies can pop
			// after it is closed; they are skipped here.
			if (currentNode.State != PathfindingAStar.Node.NodeEvaluationState.Close)
			{
				currentNode.State = PathfindingAStar.Node.NodeEvaluationState.Close;
				if (stopPredicate(start, WorldPosition.Invalid, pathfindingContext, currentNode.Position, flags))
				{
					result = this.BuildWorldPath(startNode, currentNode, pathfindingContext, flags);
					break;
				}
				// The service calls below read the remaining points from the context, so it is set
				// to the expanded node's value first.
				pathfindingContext.CurrentMovementPoints = currentNode.CurrentMovementPoints;
				bool currentStopable = this.pathfindingService.IsTileStopable(currentNode.Position, pathfindingContext, flags, null);
				float costSinceLastStop = 0f;
				// From a non-stopable tile, walks back along Previous and sums transition costs
				// until it reaches a stopable tile or the start, giving the cost spent since the
				// last stop. Example: stop S, then non-stop A and B, with costs 2 from S to A and
				// 3 from A to B. At B it adds 3, finds A non-stopable, adds 2, and ends at S, for
				// a total of 5.
				if (!currentStopable && currentNode.Previous != null)
				{
					PathfindingAStar.Node stepNode = currentNode;
					PathfindingAStar.Node stepPreviousNode = currentNode.Previous;
					do
					{
						costSinceLastStop += this.pathfindingService.GetTransitionCost(stepPreviousNode.Position, stepNode.Position, pathfindingContext, flags, null);
						stepNode = stepPreviousNode;
						stepPreviousNode = stepNode.Previous;
					}
					while (stepNode != null && stepPreviousNode != null && !this.pathfindingService.IsTileStopable(stepNode.Position, pathfindingContext, flags, null));
				}
				float movementPoints = currentNode.CurrentMovementPoints;
				int rowParity = currentNode.Position.Row % 2;
				for (int k = 0; k < 6; k += 1)
				{
					int[] offset = WorldPosition.NeighborOffsets[rowParity][k];
					// Neighbour offsets depend on row parity; positions that GetValidPosition
					// leaves invalid are skipped.
					WorldPosition validPosition = WorldPosition.GetValidPosition(new WorldPosition(currentNode.Position.Row + offset[0], currentNode.Position.Column + offset[1]), this.world.WorldParameters);
					if (validPosition.IsValid)
					{
						PathfindingAStar.Node neighbourNode = this.astar[(int)validPosition.Row, (int)validPosition.Column];
						// Only neighbours already closed in this search are skipped; nodes stamped
						// by an earlier request pass whatever their old state.
						if (neighbourNode.PathfindingRequestId != this.pathfindingRequestId || neighbourNode.State != PathfindingAStar.Node.NodeEvaluationState.Close)
						{
							if (searchZone == null || searchZone.Contains(validPosition, this.world.WorldParameters))
							{
								float transitionCost = this.pathfindingService.GetTransitionCost(currentNode.Position, validPosition, pathfindingContext, flags, null);
								// An infinite cost marks a move the service forbids.
								if (!float.IsPositiveInfinity(transitionCost))
								{
									float stepCost = transitionCost;
									// Reset for each neighbour, because the branch below may raise
									// it to the maximum.
									movementPoints = currentNode.CurrentMovementPoints;
									bool neighbourStopable = this.pathfindingService.IsTileStopable(neighbourNode.Position, pathfindingContext, flags, null);
									// Entering a non-stop tile without enough points left costs
									// the unused remainder too, and the budget restarts at a full
									// turn. Example: 2 left, cost 3, max 5 gives a step of 5 and 5
									// - 3 = 2 left.
									if (!neighbourStopable && pathfindingContext.CurrentMovementPoints <= stepCost)
									{
										stepCost += pathfindingContext.CurrentMovementPoints;
										movementPoints = pathfindingContext.MaximumMovementPoints;
									}
									// From a non-stopable tile, neighbours are expanded only while
									// the cost since the last stop stays under one full budget.
									// With a maximum of 5 and the total of 5 from the example
									// above, B expands nothing.
									if (currentStopable || pathfindingContext.MaximumMovementPoints > costSinceLastStop)
									{
										// A node stamped by an older request is cleared before
										// relaxing. Nodes left at 255 after a wipe are not cleared
										// here, since 255 is never below a live id, but their
										// infinite Dist already lets the relaxation pass.
										if (neighbourNode.PathfindingRequestId < this.pathfindingRequestId)
										{
											neighbourNode.Previous = null;
											neighbourNode.Dist = float.PositiveInfinity;
											neighbourNode.Score = float.PositiveInfinity;
											neighbourNode.PathfindingRequestId = 255;
											neighbourNode.State = PathfindingAStar.Node.NodeEvaluationState.None;
										}
										float neighbourDist = currentNode.Dist + stepCost;
										// Relaxes when the node is not yet open in this search, or
										// when the new distance is shorter.
										if (neighbourNode.State != PathfindingAStar.Node.NodeEvaluationState.Open || neighbourDist < neighbourNode.Dist)
										{
											neighbourNode.State = PathfindingAStar.Node.NodeEvaluationState.Open;
											neighbourNode.Previous = currentNode;
											neighbourNode.Dist = neighbourDist;
											neighbourNode.CurrentMovementPoints = movementPoints - transitionCost;
											bool stopableOnArrival = this.pathfindingService.IsTileStopable(validPosition, pathfindingContext, flags, null);
											// A leg that runs out of points on a stopable tile
											// ends the turn there, so the next leg starts full.
											// Example: 3 left, cost 3, stopable, so 0 becomes the
											// maximum.
											if (neighbourNode.CurrentMovementPoints <= 0f && stopableOnArrival)
											{
												neighbourNode.CurrentMovementPoints = pathfindingContext.MaximumMovementPoints;
											}
											// With no heuristic, the score equals the distance and
											// the search is uniform-cost.
											neighbourNode.Score = neighbourNode.Dist;
											neighbourNode.PathfindingRequestId = this.pathfindingRequestId;
											this.openSet.Add(neighbourNode);
										}
									}
								}
							}
						}
					}
				}
			}
		}
		return result;
	}
	/// <summary>
	/// Accepts the goal itself when it is stopable. Otherwise it accepts any stopable tile from
	/// which a move to the goal has finite cost once armies, cities, points of interest and sieges
	/// are ignored.
	/// </summary>
	public bool DefaultStopPredicate(WorldPosition start, WorldPosition goal, PathfindingContext pathfindingContext, WorldPosition evaluatedPosition, PathfindingFlags flags)
	{
		bool stopable = this.pathfindingService.IsTileStopable(goal, pathfindingContext, flags, null);
		if (stopable && evaluatedPosition.Row == goal.Row && evaluatedPosition.Column == goal.Column)
		{
			return true;
		}
		if (!stopable)
		{
			PathfindingFlags flags2 = flags | (PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreCities | PathfindingFlags.IgnorePOI | PathfindingFlags.IgnoreSieges);
			if (!float.IsPositiveInfinity(this.pathfindingService.GetTransitionCost(evaluatedPosition, goal, pathfindingContext, flags2, null)) && this.pathfindingService.IsTileStopable(evaluatedPosition, pathfindingContext, flags, null))
			{
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Same loop as FindLocation, plus a goal heuristic and the optional per-tile rules, transition
	/// context and search area in worldContext. A null predicate becomes DefaultStopPredicate.
	/// Returns null when the heap empties or when the accepted tile is the start.
	/// </summary>
	public PathfindingResult FindPath(WorldPosition start, WorldPosition goal, PathfindingContext pathfindingContext, PathfindingAStar.StopPredicate stopPredicate = null, PathfindingWorldContext worldContext = null, PathfindingFlags flags = (PathfindingFlags)0)
	{
		if (stopPredicate == null)
		{
			stopPredicate = new PathfindingAStar.StopPredicate(this.DefaultStopPredicate);
		}
		if (this.pathfindingRequestId + 1 < 255)
		{
			this.pathfindingRequestId += 1;
		}
		else
		{
			this.pathfindingRequestId = 0;
			for (short i = 0; i < (short)this.astar.GetLength(0); i += 1)
			{
				for (short j = 0; j < (short)this.astar.GetLength(1); j += 1)
				{
					PathfindingAStar.Node node = this.astar[(int)i, (int)j];
					node.Dist = float.PositiveInfinity;
					node.Score = float.PositiveInfinity;
					node.Previous = null;
					node.PathfindingRequestId = 255;
				}
			}
		}
		this.openSet.Clear();
		PathfindingAStar.Node startNode = this.astar[(int)start.Row, (int)start.Column];
		startNode.CurrentMovementPoints = ((pathfindingContext.CurrentMovementPoints <= 0f) ? pathfindingContext.MaximumMovementPoints : pathfindingContext.CurrentMovementPoints);
		startNode.Dist = 0f;
		startNode.Previous = null;
		startNode.PathfindingRequestId = this.pathfindingRequestId;
		// Unlike in FindLocation, the start's score includes the estimate to the goal.
		startNode.Score = startNode.Dist + this.Heuristic(start, goal);
		startNode.State = PathfindingAStar.Node.NodeEvaluationState.Open;
		this.openSet.Add(startNode);
		PathfindingResult result = null;
		while (this.openSet.Count > 0)
		{
			PathfindingAStar.Node currentNode = this.openSet.Remove();
			if (currentNode.State != PathfindingAStar.Node.NodeEvaluationState.Close)
			{
				currentNode.State = PathfindingAStar.Node.NodeEvaluationState.Close;
				if (stopPredicate(start, goal, pathfindingContext, currentNode.Position, flags))
				{
					result = this.BuildWorldPath(startNode, currentNode, pathfindingContext, flags);
					break;
				}
				pathfindingContext.CurrentMovementPoints = currentNode.CurrentMovementPoints;
				PathfindingRule pathfindingRule;
				if (worldContext != null && worldContext.AdditionalRules != null)
				{
					// The rule for the expanded tile is used for its own stop check; each neighbour's
					// stop check below looks up that neighbour's own rule, which also replaces this
					// one after a relaxation succeeds.
					pathfindingRule = worldContext.AdditionalRules[currentNode.Position];
				}
				else
				{
					pathfindingRule = null;
				}
				PathfindingRule rule = pathfindingRule;
				bool currentStopable = this.pathfindingService.IsTileStopable(currentNode.Position, pathfindingContext, flags, rule);
				float costSinceLastStop = 0f;
				if (!currentStopable && currentNode.Previous != null)
				{
					PathfindingAStar.Node stepNode = currentNode;
					PathfindingAStar.Node stepPreviousNode = currentNode.Previous;
					do
					{
						// Unlike in FindLocation, the back-walk passes worldContext to the cost
						// calls.
						costSinceLastStop += this.pathfindingService.GetTransitionCost(stepPreviousNode.Position, stepNode.Position, pathfindingContext, flags, worldContext);
						stepNode = stepPreviousNode;
						stepPreviousNode = stepNode.Previous;
					}
					while (stepNode != null && stepPreviousNode != null && !this.pathfindingService.IsTileStopable(stepNode.Position, pathfindingContext, flags, rule));
				}
				float movementPoints = currentNode.CurrentMovementPoints;
				int rowParity = currentNode.Position.Row % 2;
				for (int k = 0; k < 6; k += 1)
				{
					int[] offset = WorldPosition.NeighborOffsets[rowParity][k];
					WorldPosition validPosition = WorldPosition.GetValidPosition(new WorldPosition(currentNode.Position.Row + offset[0], currentNode.Position.Column + offset[1]), this.world.WorldParameters);
					if (validPosition.IsValid)
					{
						PathfindingAStar.Node neighbourNode = this.astar[(int)validPosition.Row, (int)validPosition.Column];
						if (neighbourNode.PathfindingRequestId != this.pathfindingRequestId || neighbourNode.State != PathfindingAStar.Node.NodeEvaluationState.Close)
						{
							// A null worldContext or SearchArea leaves the whole map open.
							if (worldContext == null || worldContext.SearchArea == null || worldContext.SearchArea.Contains(validPosition, this.world.WorldParameters))
							{
								float transitionCost = this.pathfindingService.GetTransitionCost(currentNode.Position, validPosition, pathfindingContext, flags, worldContext);
								if (!float.IsPositiveInfinity(transitionCost))
								{
									float stepCost = transitionCost;
									movementPoints = currentNode.CurrentMovementPoints;
									// The neighbour's own rule decides here whether the lost
									// remainder is charged.
									bool neighbourStopable = this.pathfindingService.IsTileStopable(neighbourNode.Position, pathfindingContext, flags, (worldContext != null && worldContext.AdditionalRules != null) ? worldContext.AdditionalRules[validPosition] : null);
									if (!neighbourStopable && pathfindingContext.CurrentMovementPoints <= stepCost)
									{
										stepCost += pathfindingContext.CurrentMovementPoints;
										movementPoints = pathfindingContext.MaximumMovementPoints;
									}
									if (currentStopable || pathfindingContext.MaximumMovementPoints > costSinceLastStop)
									{
										if (neighbourNode.PathfindingRequestId < this.pathfindingRequestId)
										{
											neighbourNode.Previous = null;
											neighbourNode.Dist = float.PositiveInfinity;
											neighbourNode.Score = float.PositiveInfinity;
											neighbourNode.PathfindingRequestId = 255;
											neighbourNode.State = PathfindingAStar.Node.NodeEvaluationState.None;
										}
										float neighbourDist = currentNode.Dist + stepCost;
										if (neighbourNode.State != PathfindingAStar.Node.NodeEvaluationState.Open || neighbourDist < neighbourNode.Dist)
										{
											neighbourNode.State = PathfindingAStar.Node.NodeEvaluationState.Open;
											neighbourNode.Previous = currentNode;
											neighbourNode.Dist = neighbourDist;
											// As in FindLocation, the remaining points subtract
											// the raw transition cost, not the step cost that
											// includes any lost remainder.
											neighbourNode.CurrentMovementPoints = movementPoints - transitionCost;
											if (worldContext != null && worldContext.AdditionalRules != null)
											{
												rule = worldContext.AdditionalRules[validPosition];
											}
											else
											{
												rule = null;
											}
											bool stopableOnArrival = this.pathfindingService.IsTileStopable(validPosition, pathfindingContext, flags, rule);
											if (neighbourNode.CurrentMovementPoints <= 0f && stopableOnArrival)
											{
												neighbourNode.CurrentMovementPoints = pathfindingContext.MaximumMovementPoints;
											}
											// Neighbours are ranked by distance plus the weighted
											// estimate to the goal.
											neighbourNode.Score = neighbourNode.Dist + this.Heuristic(neighbourNode.Position, goal);
											neighbourNode.PathfindingRequestId = this.pathfindingRequestId;
											this.openSet.Add(neighbourNode);
										}
									}
								}
							}
						}
					}
				}
			}
		}
		return result;
	}
	/// <summary>
	/// Returns 0 for impassable ground tiles, 1 upward for each connected ground region, and 65535
	/// for tiles not yet labelled. Throws on an invalid position.
	/// </summary>
	public ushort GetGroundCapacityConnectivityGraphIndex(WorldPosition position)
	{
		if (!position.IsValid)
		{
			throw new ArgumentException("Position argument is not valid.");
		}
		// Load must have run first; until then the array is null.
		return this.groundCapacityConnectivityGraph[(int)position.Row, (int)position.Column];
	}
	public void Load()
	{
		// The node table is indexed [row, column]. Calling Load again discards all search state
		// held on the old nodes.
		this.astar = new PathfindingAStar.Node[(int)this.world.WorldParameters.Rows, (int)this.world.WorldParameters.Columns];
		short row = 0;
		while (row < this.world.WorldParameters.Rows)
		{
			for (short column = 0; column < this.world.WorldParameters.Columns; column += 1)
			{
				this.astar[(int)row, (int)column] = new PathfindingAStar.Node(new WorldPosition(row, column));
			}
			row += 1;
		}
		this.UpdateGraphConnectivity();
	}
	private PathfindingResult BuildWorldPath(PathfindingAStar.Node startNode, PathfindingAStar.Node goalNode, PathfindingContext pathfindingContext, PathfindingFlags flags = (PathfindingFlags)0)
	{
		// Shared cache, cleared here; ToArray copies it, so a returned result is unaffected by the
		// next build.
		this.pathBuildingCache.Clear();
		this.pathBuildingCache.Insert(0, goalNode.Position);
		PathfindingAStar.Node node = goalNode;
		// Prepends each step so the list runs from start to goal; links C to B to S give S, B, C.
		// A chain that breaks before reaching start returns null.
		while (node != startNode)
		{
			if (node.Previous == null)
			{
				return null;
			}
			node = node.Previous;
			this.pathBuildingCache.Insert(0, node.Position);
		}
		// A goal equal to the start leaves one position, which gives null.
		if (this.pathBuildingCache.Count >= 2)
		{
			return new PathfindingResult(this.world, this.pathBuildingCache.ToArray(), pathfindingContext, flags);
		}
		return null;
	}
	private float Heuristic(WorldPosition startNode, WorldPosition goalNode)
	{
		// Distance from WorldPosition.GetDistance, which takes the cyclic flag and column count,
		// scaled by 1.3. With this weight, FindPath is not guaranteed to return the cheapest path.
		return WorldPosition.GetDistance(startNode, goalNode, this.world.WorldParameters.IsCyclicWorld, this.world.WorldParameters.Columns) * 1.3f;
	}
	/// <summary>
	/// Flood fill that labels each connected region of passable ground tiles with its own number,
	/// starting at 1.
	/// </summary>
	private void UpdateGraphConnectivity()
	{
		ushort regionLabel = 1;
		short rows = this.world.WorldParameters.Rows;
		short columns = this.world.WorldParameters.Columns;
		int tileCount = rows * columns;
		// Flat index is row * columns + column, the same form the outer scan uses to skip visited
		// tiles.
		bool[] visited = new bool[tileCount];
		Queue<WorldPosition> queue = new Queue<WorldPosition>(tileCount);
		this.groundCapacityConnectivityGraph = new ushort[(int)rows, (int)columns];
		for (short rowIndex = 0; rowIndex < rows; rowIndex += 1)
		{
			for (short columnIndex = 0; columnIndex < columns; columnIndex += 1)
			{
				// 65535 marks an unlabelled tile; the enqueue test below relies on it.
				this.groundCapacityConnectivityGraph[(int)rowIndex, (int)columnIndex] = ushort.MaxValue;
				visited[rowIndex * columns + columnIndex] = false;
			}
		}
		int i = 0;
		// Each outer pass seeds a fill at the next unvisited tile. An impassable seed is labelled
		// 0 and ends its fill at once without using up a label.
		while (i < tileCount)
		{
			int row = i / (int)columns;
			int column = i % (int)columns;
			WorldPosition worldPosition = new WorldPosition(row, column);
			i++;
			queue.Enqueue(worldPosition);
			bool regionFound = false;
			while (queue.Count > 0)
			{
				worldPosition = queue.Dequeue();
				// Tiles count as visited when they are dequeued, not when they are queued.
				visited[worldPosition.Row * columns + worldPosition.Column] = true;
				if (!this.pathfindingService.IsTilePassable(worldPosition, PathfindingMovementCapacity.Ground, (PathfindingFlags)0))
				{
					this.groundCapacityConnectivityGraph[(int)worldPosition.Row, (int)worldPosition.Column] = 0;
					break;
				}
				regionFound = true;
				this.groundCapacityConnectivityGraph[(int)worldPosition.Row, (int)worldPosition.Column] = regionLabel;
				int rowParity = worldPosition.Row % 2;
				for (int j = 0; j < 6; j += 1)
				{
					int[] offset = WorldPosition.NeighborOffsets[rowParity][j];
					WorldPosition validPosition = WorldPosition.GetValidPosition(new WorldPosition(worldPosition.Row + offset[0], worldPosition.Column + offset[1]), this.world.WorldParameters);
					if (validPosition.IsValid)
					{
						float transitionCost = this.pathfindingService.GetTransitionCost(worldPosition, validPosition, PathfindingMovementCapacity.Ground, (PathfindingFlags)0);
						if (!float.IsPositiveInfinity(transitionCost))
						{
							// A neighbour is queued only when a ground move to it has finite cost,
							// it is still unlabelled, and it is not already waiting; the duplicate
							// check scans the whole queue.
							if (this.groundCapacityConnectivityGraph[(int)validPosition.Row, (int)validPosition.Column] == ushort.MaxValue)
							{
								bool alreadyQueued = false;
								foreach (WorldPosition current in queue)
								{
									if (current == validPosition)
									{
										alreadyQueued = true;
										break;
									}
								}
								if (!alreadyQueued)
								{
									queue.Enqueue(validPosition);
								}
							}
						}
					}
				}
			}
			if (regionFound)
			{
				regionLabel += 1;
			}
			// Skips tiles an earlier fill visited, so no region is seeded twice.
			while (i < visited.Length && visited[i])
			{
				i++;
			}
		}
	}
}
