/*
 * Builds a hierarchical pathfinding graph out of clusters and extends it level by level. The
 * constructor runs BuildGraph on the low-level abstraction. For every cluster contact area it
 * creates or reuses a border node on each side, links them with Inter edges at level 0, then joins
 * every ordered pair of nodes inside each cluster with Intra edges per shared movement capacity.
 * AddLevelToGraph repeats this for a higher abstraction, but it only reuses border nodes that
 * already exist, records the new level on them and adds Intra edges tagged with that level. The
 * pathfinding service supplies every transition cost.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Diagnostics;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

[Tag("Pathfinding")]
public class PathFindingGraph {

    /// <summary>
    /// Fetched once in the constructor through gameService.Game.Services, so building a graph needs
    /// a running game with services.
    /// </summary>
    private IPathfindingService pathfindingService;
    /// <summary>
    /// Passed to ClusterContactArea.GetNodePositions so neighbour tiles can be turned into valid
    /// world positions.
    /// </summary>
    private World world;
	/// <summary>
	/// Kept in the order added: the low-level abstraction first, from BuildGraph, then one entry
	/// per AddLevelToGraph call.
	/// </summary>
	private List<IWorldAbstraction> worldAbstractions = new List<IWorldAbstraction>();

    /// <summary>
    /// Initializes a new instance of the <see cref="PathFindingGraph"/> class.
    /// </summary>
    /// <param name="abstractWorld">The abstract world.</param>
    public PathFindingGraph(WorldLowLevelAbstraction abstractWorld, PathfindingMovementCapacity[] movementCapacities) {
        IGameService gameService = Services.GetService<IGameService>();
        this.pathfindingService = ((Cyrotor.Unity.Framework.IServiceProvider)gameService.Game.Services).GetService<IPathfindingService>();
        // Set before BuildGraph runs, because AddClusterContactArea hands it to GetNodePositions.
        this.world = abstractWorld.World;
		this.BuildGraph(abstractWorld, movementCapacities);
    }

	/// <summary>
	/// Gets the nodes.
	/// </summary>
	public List<PathFindingNode> Nodes { get; private set; }

	/// <summary>
	/// Adds the level to graph.
	/// </summary>
	/// <param name="worldAbstraction">The world abstraction.</param>
	/// <param name="level">The level.</param>
	public void AddLevelToGraph(WorldAbstraction worldAbstraction, byte level, PathfindingMovementCapacity[] movementCapacities) {
		// Appended rather than replaced, so GetWorldAbstractions lists the levels in call order.
		this.worldAbstractions.Add(worldAbstraction);
        // The contact-area pass runs first because SetClusterContactAreaLevel may append border
        // nodes to cluster lists, and the Intra pass below must see them.
        int rows = worldAbstraction.Clusters.GetLength(0);
        int columns = worldAbstraction.Clusters.GetLength(1);
        for (int i = 0; i < rows; i++) { 
		    for (int j = 0; j < columns; j++) {
			    Cluster cluster = worldAbstraction.Clusters[i, j];
                for (int contactAreaIndex = 0; contactAreaIndex < cluster.ClusterContactAreas.Count; contactAreaIndex++) {
                    ClusterContactArea contactArea = cluster.ClusterContactAreas[contactAreaIndex];
                    // No node is created at this level; pairs whose nodes are missing are dropped
                    // inside SetClusterContactAreaLevel.
                    this.SetClusterContactAreaLevel(contactArea, level, worldAbstraction.HierarchicalPathfinding);
                }
            }
        }
		for (int i = 0; i < rows; i++) { 
			for (int j = 0; j < columns; j++) {
				Cluster cluster = worldAbstraction.Clusters[i, j];
				List<PathFindingNode> nodes = cluster.Nodes;
                // The capacity loop is outermost here and innermost in BuildGraph; both visit each
                // (source, destination, capacity) triple once. For example, 3 nodes and 2
                // capacities give at most 3 × 2 × 2 = 12 path queries per cluster.
                for (int mapping = 0; mapping < movementCapacities.Length; mapping++) {
                    for (int sourceIndex = 0; sourceIndex < nodes.Count; sourceIndex++) {
                        PathFindingNode source = nodes[sourceIndex];
                        // Bitwise test: the source is skipped unless it carries at least one flag
                        // of this capacity.
                        if ((movementCapacities[mapping] & source.MovementCapacities) == 0) {
                            continue;
                        }
                        for (int destinationIndex = 0; destinationIndex < nodes.Count; destinationIndex++) {
                            PathFindingNode destination = nodes[destinationIndex];
                            if (source == destination) {
                                continue;
                            }
                            if ((movementCapacities[mapping] & destination.MovementCapacities) == 0) {
                                continue;
                            }
                            // An infinite length means no path inside the cluster for this
                            // capacity, so no edge is added.
                            float pathLength = cluster.GetPathLengthInCluster(source, destination, movementCapacities[mapping]);
                            if (pathLength < float.PositiveInfinity) {
                                // AddEdge is called once for each capacity that has a path, so one
                                // node pair can receive several calls.
                                source.AddEdge(destination, pathLength, PathFindingEdge.EdgeType.Intra, level, movementCapacities[mapping]);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Gets the world abstractions.
    /// </summary>
    /// <returns></returns>
    public IWorldAbstraction[] GetWorldAbstractions() {
        // ToArray returns a copy, so callers cannot add or remove abstractions through it.
        return this.worldAbstractions.ToArray();
    }

    /// <summary>
    /// Resets the A* caches for all nodes.
    /// </summary>
    public void ResetNodes() {
        // Only nodes held in Nodes are reset, and Nodes receives only the nodes that
        // AddClusterContactArea creates.
        for (int i = 0; i < this.Nodes.Count; i++) {
            this.Nodes[i].ResetAStarCache();
        }
    }


    /// <summary>
    /// Adds the cluster contact area.
    /// </summary>
    /// <param name="contactArea">The contact area.</param>
    /// <param name="level">The level.</param>
    /// <param name="pathfinding">The pathfinding.</param>
    private void AddClusterContactArea(ClusterContactArea contactArea, byte level, HierarchicalPathfindingAStar pathfinding) {
        // An area whose input-side nodes already have an edge straight to one of its output-side
        // nodes is not linked again.
        if (contactArea.IsConnected()) {
            return;
        }
        // input -> output
        List<PathFindingNode> inputNodes = contactArea.Input.Cluster.Nodes;
        List<PathFindingNode> outputNodes = contactArea.Output.Cluster.Nodes;
        // Each entry is [input tile, output tile]. GetNodePositions returns at most two: one from
        // the start of the input tile list and one at least five entries further on.
        List<WorldPosition[]> nodePositions = contactArea.GetNodePositions(this.world, pathfinding);
        for (int i = 0; i < nodePositions.Count; i++) {
            // An existing node on the tile is reused, so several contact areas can share one
            // border node.
            PathFindingNode source = inputNodes.Find(node => node.Position == nodePositions[i][0]);
            PathFindingNode destination = outputNodes.Find(node => node.Position == nodePositions[i][1]);
            if (source == null) {
                source = new PathFindingNode(level, nodePositions[i][0]);
                // New nodes go into both the cluster list and Nodes, so the Intra pass in
                // BuildGraph and ResetNodes both reach them.
                inputNodes.Add(source);
                this.Nodes.Add(source);
            }
            if (destination == null) {
                destination = new PathFindingNode(level, nodePositions[i][1]);
                outputNodes.Add(destination);
                this.Nodes.Add(destination);
            }
            // OR accumulates flags, so a node reused by areas with different capacities carries
            // all of them; the Intra passes test against these flags.
            source.MovementCapacities |= contactArea.MovementCapacity;
            destination.MovementCapacities |= contactArea.MovementCapacity;
            // Cost is queried separately for each direction, so a crossing passable only one way
            // gets only that edge.
            float cost = this.pathfindingService.GetTransitionCost(source.Position, destination.Position, contactArea.MovementCapacity);
            if (!float.IsInfinity(cost)) {
                source.AddEdge(destination, cost, PathFindingEdge.EdgeType.Inter, level, contactArea.MovementCapacity);
            }
            // output -> input
            cost = this.pathfindingService.GetTransitionCost(destination.Position, source.Position, contactArea.MovementCapacity);
            if (!float.IsInfinity(cost)) {
                destination.AddEdge(source, cost, PathFindingEdge.EdgeType.Inter, level, contactArea.MovementCapacity);
            }
        }
    }

    /// <summary>
    /// Build the path finding graph.
    /// </summary>
    /// <param name="abstractWorld">The abstract world.</param>
    private void BuildGraph(WorldLowLevelAbstraction abstractWorld, PathfindingMovementCapacity[] movementCapacities) {
        // Cleared first so the low-level abstraction sits at index 0.
        this.worldAbstractions.Clear();
        this.worldAbstractions.Add(abstractWorld);
        int rows = abstractWorld.Clusters.GetLength(0);
        int columns = abstractWorld.Clusters.GetLength(1);
        // Must exist before the contact-area pass, which appends to it.
        this.Nodes = new List<PathFindingNode>();
        for (int i = 0; i < rows; i++) { 
		    for (int j = 0; j < columns; j++) {
			    Cluster cluster = abstractWorld.Clusters[i, j];
                for (int contactAreaIndex = 0; contactAreaIndex < cluster.ClusterContactAreas.Count; contactAreaIndex++) {
                    ClusterContactArea contactArea = cluster.ClusterContactAreas[contactAreaIndex];
                    this.AddClusterContactArea(contactArea, 0, abstractWorld.HierarchicalPathfinding);
                }
            }
        }
		// Runs after every contact area is processed, so each cluster already lists the border
		// nodes created from both sides.
		for (int i = 0; i < rows; i++) { 
			for (int j = 0; j < columns; j++) {
				Cluster cluster = abstractWorld.Clusters[i, j];
				List<PathFindingNode> nodes = cluster.Nodes;
				for (int sourceIndex = 0; sourceIndex < nodes.Count; sourceIndex++) {
					PathFindingNode source = nodes[sourceIndex];
					for (int destinationIndex = 0; destinationIndex < nodes.Count; destinationIndex++) {
						PathFindingNode destination = nodes[destinationIndex];
                        if (source == destination) {
                            continue;
                        }
                        for (int mappindIndex = 0; mappindIndex < movementCapacities.Length; mappindIndex++) {
                            // The capacity is skipped unless both ends carry a flag of it.
                            if ((source.MovementCapacities & movementCapacities[mappindIndex]) == 0 || (destination.MovementCapacities & movementCapacities[mappindIndex]) == 0) {
                                continue;
                            }
                            float pathLength = cluster.GetPathLengthInCluster(source, destination, movementCapacities[mappindIndex]);
                            if (pathLength < float.PositiveInfinity) {
                                source.AddEdge(destination, pathLength, PathFindingEdge.EdgeType.Intra, 0, movementCapacities[mappindIndex]);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets the cluster contact area level.
    /// </summary>
    /// <param name="contactArea">The contact area.</param>
    /// <param name="level">The level.</param>
    /// <param name="pathfinding">The pathfinding.</param>
    private void SetClusterContactAreaLevel(ClusterContactArea contactArea, byte level, HierarchicalPathfindingAStar pathfinding) {
        Cluster inputCluster = contactArea.Input.Cluster;
        Cluster outputCluster = contactArea.Output.Cluster;
        List<PathFindingNode> inputNodes = contactArea.Input.Cluster.Nodes;
        List<PathFindingNode> outputNodes = contactArea.Output.Cluster.Nodes;
        List<WorldPosition[]> nodePositions = contactArea.GetNodePositions(this.world, pathfinding);
        for (int i = 0; i < nodePositions.Count; i++) {
            // Matches on Row and Column only, not on the full WorldPosition equality used in
            // AddClusterContactArea.
            PathFindingNode source = inputNodes.Find(node => node.Position.Row == nodePositions[i][0].Row && node.Position.Column == nodePositions[i][0].Column);
            PathFindingNode destination = outputNodes.Find(node => node.Position.Row == nodePositions[i][1].Row && node.Position.Column == nodePositions[i][1].Column);
            // those happen when the cluster has some unreachable tiles
            if (source == null) {
                // A missing node means the pair is dropped at this level rather than created.
                continue;
            }
            if (destination == null) {
                continue;
            }
            // The node is appended only when it is not already in the list, so repeated
            // levels leave no duplicates in Nodes.
            if (!inputCluster.Nodes.Contains(source)) {
                inputCluster.Nodes.Add(source);
            }
            if (!outputCluster.Nodes.Contains(destination)) {
                outputCluster.Nodes.Add(destination);
            }
            // Both ends are updated, so each records the other for this level.
            source.SetLevel(level, destination);
            destination.SetLevel(level, source);
        }
    }
}
