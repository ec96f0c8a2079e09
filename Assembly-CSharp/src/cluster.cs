/*
 * Models one square block of the world grid at a given hierarchy level, whose passable border
 * stretches serve as entry points for route-finding between blocks. The constructor derives the
 * block's rectangle, clamped to the world edge. ComputeClusterGates splits the border into gates
 * per movement capacity. ComputeClusterContactAreas then pairs each gate with matching gates of
 * neighbouring clusters; it reads those neighbours' gate lists, so gates must exist on every
 * cluster first. Path cost inside the block is delegated to the hierarchical pathfinder, and
 * Dispose drops all references.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Diagnostics;

[Tag("Pathfinding")]
public class Cluster {
    private HierarchicalPathfindingAStar hierarchicalPathfinding;
    private List<ClusterGate> clusterGates;
    private IPathfindingService pathfindingService;

    public Cluster(World world, HierarchicalPathfindingAStar hierarchicalPathfinding, short row, short col, short size, byte level) {
        this.hierarchicalPathfinding = hierarchicalPathfinding;
        this.World = world;
        // The pathfinding service is fetched once here, so a game with that service must already
        // exist when clusters are built.
        this.pathfindingService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>().Game.Services.GetService<IPathfindingService>();
        this.Row = row;
        this.Column = col;
        // The origin is the grid index scaled by size, e.g. row 2, col 3, size 8 gives (16, 24).
        this.WorldPosition = new WorldPosition(row * size, col * size);
        this.Size = size;
        this.ClusterContactAreas = new List<ClusterContactArea>();
        this.clusterGates = new List<ClusterGate>();
        this.Nodes = new List<PathFindingNode>();
        this.Level = level;
        // Clamping keeps edge clusters inside the map: with 20 rows, size 8 and row 2, rows run 16
        // to 19 rather than 16 to 23.
        short firstRow = (short)Math.Min(this.WorldPosition.Row, world.WorldParameters.Rows - 1);
        short lastRow = (short)Math.Min(this.WorldPosition.Row + this.Size - 1, world.WorldParameters.Rows - 1);
        short firstColumn = (short)Math.Min(this.WorldPosition.Column, world.WorldParameters.Columns - 1);
        short lastColumn = (short)Math.Min(this.WorldPosition.Column + this.Size - 1, world.WorldParameters.Columns - 1);
        // Max takes the lower row index with the higher column, and min the higher row with the
        // lower column.
        WorldPosition max = new WorldPosition(firstRow, lastColumn);
        WorldPosition min = new WorldPosition(lastRow, firstColumn);
        this.ClusterWorldRect = new WorldRect(min, max, world.WorldParameters);
    }

    ~Cluster() {
        this.Dispose(false);
    }

    public void ComputeClusterContactAreas() {
        // Element 1 of each transition is looked up at this cluster's level to find the cluster on
        // the other side.
        List<WorldPosition[]> transitions = this.ClusterWorldRect.GetTransitions(this.World.WorldParameters);
        List<Cluster> clusterList = new List<Cluster>();
        for (int i = 0; i < transitions.Count; ++i) {
            Cluster cluster = this.hierarchicalPathfinding.FindCluster(transitions[i][1], this.Level);
            // Several transitions lead into the same neighbour, so each neighbour is kept once.
            if (!clusterList.Contains(cluster))
                clusterList.Add(cluster);
        }
        foreach (ClusterGate inputGate in this.clusterGates) {
            for (int index = 0; index < clusterList.Count; ++index) {
                Cluster cluster = clusterList[index];
                // A contact needs the same movement capacity and gates adjacent on the grid.
                Predicate<ClusterGate> match = (ClusterGate neighbourGate) => {
                    if (neighbourGate.MovementCapacity == inputGate.MovementCapacity)
                        return neighbourGate.IsAdjacent(inputGate, this.World.WorldParameters);
                    return false;
                };
                List<ClusterGate> clusterGateList = cluster.clusterGates.FindAll(match);
                for (int i = 0; i < clusterGateList.Count; ++i) {
                    ClusterGate clusterGate = clusterGateList[i];
                    // One contact area is added per matching pair, so a single gate can produce
                    // several.
                    ClusterContactArea clusterContactArea = new ClusterContactArea(this.World, inputGate, clusterGate);
                    this.ClusterContactAreas.Add(clusterContactArea);
                }
            }
        }
    }

    public void ComputeClusterGates(PathfindingMovementCapacity[] movementCapacities) {
        WorldPosition[] borderTiles = this.ClusterWorldRect.GetBorderTiles(this.World.WorldParameters);
        for (int capacityIndex = 0; capacityIndex < movementCapacities.Length; ++capacityIndex) {
            ClusterGate clusterGate = new ClusterGate(this, movementCapacities[capacityIndex]);
            for (int tileIndex = 0; tileIndex < borderTiles.Length; ++tileIndex) {
                // A gate may only begin on a passable tile; impassable tiles are skipped while the
                // gate is empty.
                if (clusterGate.Tiles.Count == 0) {
                    if (this.pathfindingService.IsTilePassable(borderTiles[tileIndex], movementCapacities[capacityIndex], PathfindingFlags.None))
                        clusterGate.AddTile(borderTiles[tileIndex]);
                }
                else {
                    // Tiles is non-empty only after a tile was added, so tileIndex is at least 1 and
                    // tileIndex - 1 is valid.
                    float transitionCost = this.pathfindingService.GetTransitionCost(borderTiles[tileIndex - 1], borderTiles[tileIndex], movementCapacities[capacityIndex], PathfindingFlags.None);
                    // An infinite step closes the current gate and the current tile, if passable, opens
                    // the next one: for border tiles A, B, C with B to C blocked, gates are {A, B} and {C}.
                    if (float.IsInfinity(transitionCost)) {
                        this.clusterGates.Add(clusterGate);
                        clusterGate = new ClusterGate(this, movementCapacities[capacityIndex]);
                        if (this.pathfindingService.IsTilePassable(borderTiles[tileIndex], movementCapacities[capacityIndex], PathfindingFlags.None))
                            clusterGate.AddTile(borderTiles[tileIndex]);
                    }
                    else
                        clusterGate.AddTile(borderTiles[tileIndex]);
                }
            }
            // The last open gate is only saved here.
            if (clusterGate.Tiles.Count > 0)
                this.clusterGates.Add(clusterGate);
        }
    }

    /// <summary>
    /// Only this cluster's lists are cleared; neighbours keep contact areas that reference its
    /// gates.
    /// </summary>
    public void ClearEntrances() {
        this.ClusterContactAreas.Clear();
        this.clusterGates.Clear();
    }

    public void Dispose() {
        this.Dispose(true);
    }

    /// <summary>
    /// No path gives positive infinity, so callers can compare costs without a null check.
    /// </summary>
    public float GetPathLengthInCluster(PathFindingNode start, PathFindingNode goal, PathfindingMovementCapacity movementCapacities) {
        PathfindingResult pathfindingResult = this.hierarchicalPathfinding.FindPathInCluster(this, start, goal, new PathfindingContext(GameEntityGUID.Zero, null, movementCapacities, 0f, 0f));
        if (pathfindingResult == null)
            return float.PositiveInfinity;
        return pathfindingResult.GetCost();
    }

    public bool IsClusterAdjacent(Cluster cluster) {
        return this.ClusterWorldRect.IsAdjacent(cluster.ClusterWorldRect, this.World.WorldParameters);
    }

    public bool IsInCluster(WorldPosition position) {
        return this.ClusterWorldRect.Contains(position, this.World.WorldParameters);
    }

    public bool IsInCluster(Cluster cluster) {
        // Only clusters of a strictly lower level can be contained; equal or higher levels always
        // give false.
        if (cluster.Level < this.Level)
            return this.ClusterWorldRect.Contains(cluster.ClusterWorldRect, this.World.WorldParameters);
        return false;
    }

    /// <summary>
    /// Only Dispose() clears the state: after a failed constructor the finalizer would find no lists.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
        if (!disposing)
            return;
        this.World = null;
        this.ClearEntrances();
        this.Nodes.Clear();
        this.hierarchicalPathfinding = null;
        this.pathfindingService = null;
    }

    public World World { get; private set; }

    public WorldRect ClusterWorldRect { get; private set; }

    public short Column { get; private set; }

    public List<ClusterContactArea> ClusterContactAreas { get; private set; }

    public byte Level { get; private set; }

    public List<PathFindingNode> Nodes { get; private set; }

    public short Row { get; private set; }

    public short Size { get; private set; }

    public WorldPosition WorldPosition { get; private set; }
}
