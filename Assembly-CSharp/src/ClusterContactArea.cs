using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Diagnostics;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// The tiles where one cluster gate can step into a neighbouring gate for a single movement
/// capacity. The relation is directional, from Input to Output.
/// </summary>
[Tag("Pathfinding")]
public class ClusterContactArea {

    private IPathfindingService pathfindingService;
	private List<WorldPosition> inputTiles = new List<WorldPosition>();
	private List<WorldPosition> outputTiles = new List<WorldPosition>();

    /// <summary>
    /// Initializes a new instance of the <see cref="ClusterContactArea"/> class.
    /// </summary>
    /// <param name="inputCluster">The input.</param>
    /// <param name="outputCluster">The output.</param>
    public ClusterContactArea(World world, ClusterGate inputCluster, ClusterGate outputCluster) {
        IGameService gameService = Services.GetService<IGameService>();
        this.pathfindingService = ((Cyrotor.Unity.Framework.IServiceProvider)gameService.Game.Services).GetService<IPathfindingService>();
        this.Input = inputCluster;
        this.Output = outputCluster;
        this.MovementCapacity = inputCluster.MovementCapacity;
        // An input tile is kept if at least one of its six neighbours lies in Output and has a
        // finite transition cost. The break makes each tile count once.
        for (int inputIndex = 0; inputIndex < Input.Tiles.Count; inputIndex++) {
            WorldPosition inputPosition = Input.Tiles[inputIndex];
            for (int orientationIndex = 0; orientationIndex < 6; orientationIndex++) {
                WorldPosition outputNeighbourPosition = WorldPosition.GetValidPosition(WorldPosition.GetNeighbourTile(inputPosition, (WorldOrientation)orientationIndex, 1), world.WorldParameters);
                if (Output.Contains(outputNeighbourPosition) && !float.IsInfinity(this.pathfindingService.GetTransitionCost(inputPosition, outputNeighbourPosition, MovementCapacity))) {
                    inputTiles.Add(inputPosition);
                    break;
                }
            }
        }
        // This mirrors the input pass, with cost measured from the input neighbour into the output
        // tile. The two lists can differ in length.
        for (int outputIndex = 0; outputIndex < Output.Tiles.Count; outputIndex++) {
            WorldPosition outputPosition = Output.Tiles[outputIndex];
            for (int orientationIndex = 0; orientationIndex < 6; orientationIndex++) {
                WorldPosition inputNeighbourPosition = WorldPosition.GetValidPosition(WorldPosition.GetNeighbourTile(outputPosition, (WorldOrientation)orientationIndex, 1), world.WorldParameters);
                if (Input.Contains(inputNeighbourPosition) && !float.IsInfinity(this.pathfindingService.GetTransitionCost(inputNeighbourPosition, outputPosition, MovementCapacity))) {
                    outputTiles.Add(outputPosition);
                    break;
                }
            }
        }
    }

	/// <summary>
	/// Accesses to the input cluster gate.
	/// </summary>
	public ClusterGate Input { 
        get; 
        private set; 
    }

    /// <summary>
    /// Accesses to the allowed move capacity.
    /// </summary>
    public PathfindingMovementCapacity MovementCapacity { 
        get; 
        private set; 
    }

    /// <summary>
    /// Accesses to the output cluster gate.
    /// </summary>
    public ClusterGate Output { 
        get; 
        private set; 
    }


    /// <summary>
    /// Gets the size.
    /// </summary>
    public int Size {
		get {
			// Only the smaller side limits how many crossings can be paired.
			return Math.Min(inputTiles.Count, outputTiles.Count);
		}
	}

    /// <summary>
    /// Check if the passed position is part of the area.
    /// </summary>
    /// <param name="position">The position.</param>
    public bool Contains(WorldPosition position) {
        return inputTiles.Contains(position) || outputTiles.Contains(position);
    }

    /// <summary>
    /// Calculate nodes for the area.
    /// </summary>
    /// <param name="world">The world</param>
    /// <param name="pathfinding">High-level pathfinding service</param>
    /// <returns>The positions for the nodes source->destination</returns>
    public List<WorldPosition[]> GetNodePositions(World world, HierarchicalPathfindingAStar pathfinding) {
        List<WorldPosition[]> positions = new List<WorldPosition[]>();
        int inputIndex = -1;
        for (int i = 0; i < inputTiles.Count; i++) {
            List<WorldPosition> destinations = GetPossibleDestinations(world, inputTiles[i], Output);
            if (destinations.Count > 0) {
                // we try to find a possible border and use this position (like phased gates)
                PathFindingNode borderNode = this.Output.Cluster.Nodes.Find(outputNode => destinations.Contains(outputNode.Position));
                if (borderNode != null) {
                    positions.Add(new WorldPosition[] { inputTiles[i], borderNode.Position });
                } else {
                    positions.Add(new WorldPosition[] { inputTiles[i], destinations[0] });
                }
                inputIndex = i;
                break;
            }
        }
        if (inputIndex >= 0 && Size > 5) {
            // The search runs backward from the end, stopping at the fifth tile after the first
            // crossing, so the two crossings stay apart.
            for (int i = inputTiles.Count - 1; i >= inputIndex + 5; i--) {
                List<WorldPosition> destinations = GetPossibleDestinations(world, inputTiles[i], Output);
                if (destinations.Count > 0) {
                    // we try to find a possible border and use this position (like phased gates)
                    PathFindingNode borderNode = this.Output.Cluster.Nodes.Find(outputNode => destinations.Contains(outputNode.Position));
                    if (borderNode != null) {
                        positions.Add(new WorldPosition[] { inputTiles[i], borderNode.Position });
                    } else {
                        positions.Add(new WorldPosition[] { inputTiles[i], destinations[0] });
                    }
                    break;
                }
            }
        }
        return positions;

    }

    /// <summary>
	/// Check whether if there is a connection from the input to the output gate.
	/// </summary>
    /// <returns>True when connected, else false</returns> 
    public bool IsConnected() {
        // True if any input-side node already has an edge into an output-side node on this
        // boundary. This is used to skip boundaries that are already linked.
        List<PathFindingNode> inputNodes = Input.Cluster.Nodes.FindAll(node => inputTiles.Contains(node.Position));
        List<PathFindingNode> outputNodes = Output.Cluster.Nodes.FindAll(node => outputTiles.Contains(node.Position));
        for (int i = 0; i < outputNodes.Count; i++) {
            if (inputNodes.Exists(node => node.Edges.Exists((PathFindingEdge edge) => edge.Destination == outputNodes[i]))) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Gets the possible destinations.
    /// </summary>
    /// <param name="world">The world.</param>
    /// <param name="position">The position.</param>
    /// <param name="destinationEntrance">The destination entrance.</param>
    /// <returns></returns>
    private List<WorldPosition> GetPossibleDestinations(World world, WorldPosition position, ClusterGate destinationEntrance) {
        List<WorldPosition> destinations = new List<WorldPosition>();
        // The six values are treated as the six hex directions in enum order.
        for (int i = 0; i < 6; i++) {
            WorldPosition neighbourPosition = WorldPosition.GetValidPosition(WorldPosition.GetNeighbourTile(position, (WorldOrientation)i, 1), world.WorldParameters);
            if (destinationEntrance.Contains(neighbourPosition) && !float.IsInfinity(this.pathfindingService.GetTransitionCost(position, neighbourPosition, this.MovementCapacity))) {
                destinations.Add(neighbourPosition);
            }
        }
        return destinations;
    }

}
