/// <summary>
/// A link of the hierarchical pathfinding graph from one node to another: within a cluster (Intra) or between two
/// clusters (Inter), at an abstraction level, for the movement capacities it lets through, with its cost.
/// </summary>
public class PathFindingEdge
{
	public PathFindingEdge(PathFindingNode destination, float weigth, PathFindingEdge.EdgeType type, byte level, PathfindingMovementCapacity movementCapacity)
	{
		this.Destination = destination;
		this.Weigth = weigth;
		this.Type = type;
		this.Level = level;
		this.MovementCapacity = movementCapacity;
	}

	public enum EdgeType
	{
		Intra,
		Inter
	}

	public PathFindingNode Destination { get; private set; }

	public byte Level { get; set; }

	public PathfindingMovementCapacity MovementCapacity { get; set; }

	public EdgeType Type { get; private set; }

	public float Weigth { get; private set; }
}
