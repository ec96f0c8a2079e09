using System.Collections.Generic;

/// <summary>
/// A node of the hierarchical pathfinding graph: a tile on a cluster's border, the highest abstraction level it
/// serves, its outgoing edges, and the search's state (distance, score, previous node).
/// </summary>
public class PathFindingNode
{
	public PathFindingNode(int level, WorldPosition position)
	{
		this.Level = (byte)level;
		this.Position = position;
		this.Edges = new List<PathFindingEdge>();
		this.ResetAStarCache();
	}

	public float Dist { get; set; }

	public List<PathFindingEdge> Edges { get; private set; }

	public byte Level { get; set; }

	public PathfindingMovementCapacity MovementCapacities { get; set; }

	public WorldPosition Position { get; private set; }

	public PathFindingNode Previous { get; set; }

	public float Score { get; set; }

	/// <summary>
	/// Adds an edge to the destination, or updates the one there is for the same type and level (a cheaper weight
	/// wins; the capacities add up).
	/// </summary>
	public void AddEdge(PathFindingNode destination, float weigth, PathFindingEdge.EdgeType type, int level, PathfindingMovementCapacity movementCapacity)
	{
		for (int index = 0; index < this.Edges.Count; index++)
		{
			PathFindingEdge edge = this.Edges[index];
			if (edge.Destination == destination && edge.Type == type && edge.Level == level)
			{
				edge.MovementCapacity |= movementCapacity;
				if (weigth < edge.Weigth)
				{
					this.Edges[index] = new PathFindingEdge(destination, weigth, type, (byte)level, edge.MovementCapacity);
				}

				return;
			}
		}

		this.Edges.Add(new PathFindingEdge(destination, weigth, type, (byte)level, movementCapacity));
	}

	public void ResetAStarCache()
	{
		this.Dist = float.PositiveInfinity;
		this.Score = float.PositiveInfinity;
		this.Previous = null;
	}

	/// <summary>
	/// The node serves the level, and so do its edges to the destination.
	/// </summary>
	public void SetLevel(byte level, PathFindingNode destination)
	{
		if (level > this.Level)
		{
			this.Level = level;
		}

		foreach (PathFindingEdge edge in this.Edges)
		{
			if (edge.Destination == destination && level > edge.Level)
			{
				edge.Level = level;
			}
		}
	}
}
