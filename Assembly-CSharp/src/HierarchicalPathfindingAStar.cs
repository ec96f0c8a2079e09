/*
 * Answers path queries on a grid world in two ways: by plain A* limited to a rectangle, or
 * hierarchically over a graph of cluster nodes. Load must run first. It builds level 0 clusters
 * from the world, then each higher level from the one below, and adds every level to one shared
 * graph. An abstract query temporarily wires start and goal nodes into the clusters of every level
 * up to the searched one. It then runs A* over the edges allowed at that level and removes the
 * temporary nodes afterwards. The open and closed lists are static, so every instance shares them.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Diagnostics;

[Tag("Pathfinding")]
public class HierarchicalPathfindingAStar
{
    /// <summary>
    /// Reset empties these lists at the start of each abstract search, and Unload empties them too.
    /// </summary>
    private static List<PathFindingNode> closedSet = new List<PathFindingNode>();
    private static List<PathFindingNode> openSet = new List<PathFindingNode>();
    private PathfindingAStar astar;
    private PathFindingGraph graph;
    private World world;
    /// <summary>
    /// Holds one abstraction per level. Index 0 is built from the world, and each index n is built
    /// from index n-1. The array stays null until Load runs.
    /// </summary>
    private IWorldAbstraction[] worldAbstractions;
    private bool initialized;
    private short clusterWorldSize = 10;
    private short clusterSize = 2;
    private byte numberOfAbstractionLevel = 1;

    /// <summary>
    /// With numberOfAbstractionLevel 0, the default, Load builds nothing and FindAbstractPath keeps
    /// returning null. clusterWorldSize is handed to the level 0 abstraction, and clusterSize to
    /// each higher one.
    /// </summary>
    public HierarchicalPathfindingAStar(World world, PathfindingAStar astar, byte numberOfAbstractionLevel = 0, short clusterWorldSize = 10, short clusterSize = 2)
    {
        if (world == null)
        {
            throw new ArgumentNullException("world");
        }
        if (astar == null)
        {
            throw new ArgumentNullException("astar");
        }
        if (numberOfAbstractionLevel < 0)
        {
            throw new ArgumentOutOfRangeException("numberOfAbstractionLevel", "The number of abstraction level need to be positive or null.");
        }
        if (clusterWorldSize <= 1)
        {
            throw new ArgumentOutOfRangeException("clusterWorldSize", "The cluster world size need to be greater than 1.");
        }
        if (clusterSize <= 1)
        {
            throw new ArgumentOutOfRangeException("clusterSize", "The cluster size need to be greater than 1.");
        }
        this.initialized = false;
        this.astar = astar;
        this.clusterWorldSize = clusterWorldSize;
        this.clusterSize = clusterSize;
        this.numberOfAbstractionLevel = numberOfAbstractionLevel;
        this.world = world;
    }

    /// <summary>
    /// Null until Load builds at least one level, and null again after Unload.
    /// </summary>
    public PathFindingGraph Graph
    {
        get
        {
            return this.graph;
        }
    }

    /// <summary>
    /// Plain grid search limited to searchZone. It uses no abstraction level, so it does not depend
    /// on Load.
    /// </summary>
    public PathfindingResult FindPath(WorldRect searchZone, WorldPosition start, WorldPosition goal, PathfindingContext pathfindingContext)
    {
        return this.astar.FindPath(start, goal, pathfindingContext, null, new PathfindingWorldContext(searchZone, null), (PathfindingFlags)0);
    }

    public PathfindingResult FindAbstractPath(WorldRect searchZone, WorldPosition start, WorldPosition goal, PathfindingContext pathfindingContext)
    {
        if (!this.initialized)
        {
            return null;
        }
        // The search runs on the top built level. With 3 levels, level is 2.
        byte level = (byte)(this.numberOfAbstractionLevel - 1);
        return this.FindAbstractPath(searchZone, start, goal, level, pathfindingContext);
    }

    /// <summary>
    /// b is the level searched. Start and goal are looked up by row and column among the nodes of
    /// their level b clusters. A position with no node there gets a temporary node wired into
    /// levels 0 to b. That node is removed after the search, so the built graph is left as it was.
    /// </summary>
    private PathfindingResult FindAbstractPath(WorldRect searchZone, WorldPosition start, WorldPosition goal, byte b, PathfindingContext pathfindingContext)
    {
        List<PathFindingNode> startClusterNodes = this.worldAbstractions[(int)b].GetClusterFromWorldPosition(start).Nodes;
        PathFindingNode startNode = startClusterNodes.Find((PathFindingNode node) => node.Position.Row == start.Row && node.Position.Column == start.Column);
        List<PathFindingNode> goalClusterNodes = this.worldAbstractions[(int)b].GetClusterFromWorldPosition(goal).Nodes;
        PathFindingNode goalNode = goalClusterNodes.Find((PathFindingNode node) => node.Position.Row == goal.Row && node.Position.Column == goal.Column);
        bool startNodeInserted = false;
        if (startNode == null)
        {
            startNode = new PathFindingNode(0, start);
            this.InsertNode(startNode, b, pathfindingContext);
            startNodeInserted = true;
        }
        bool goalNodeInserted = false;
        if (goalNode == null)
        {
            goalNode = new PathFindingNode(0, goal);
            this.InsertNode(goalNode, b, pathfindingContext);
            goalNodeInserted = true;
        }
        PathfindingResult result = this.FindAbstractPath(searchZone, startNode, goalNode, b, pathfindingContext);
        if (startNodeInserted)
        {
            this.RemoveNode(startNode, b);
        }
        if (goalNodeInserted)
        {
            this.RemoveNode(goalNode, b);
        }
        return result;
    }

    public Cluster FindCluster(WorldPosition position, byte level)
    {
        return this.worldAbstractions[(int)level].GetClusterFromWorldPosition(position);
    }

    /// <summary>
    /// A level 0 cluster is searched tile by tile inside its rectangle. A cluster at level n is
    /// searched on the level n-1 graph, also bounded by its rectangle; a level 2 cluster, for
    /// example, is searched on the level 1 graph.
    /// </summary>
    public PathfindingResult FindPathInCluster(Cluster cluster, PathFindingNode startNode, PathFindingNode goalNode, PathfindingContext pathfindingContext)
    {
        if (cluster.Level == 0)
        {
            return this.FindPath(cluster.ClusterWorldRect, startNode.Position, goalNode.Position, pathfindingContext);
        }
        byte level = (byte)(cluster.Level - 1);
        // Start and goal are used as given, with no temporary insertion. A path can only be found
        // if they are already linked into the graph at this level.
        return this.FindAbstractPath(cluster.ClusterWorldRect, startNode, goalNode, level, pathfindingContext);
    }

    /// <summary>
    /// Splits by level like the node overload, but positions go through the inserting overload, so
    /// any tile can serve as start or goal.
    /// </summary>
    public PathfindingResult FindPathInCluster(Cluster cluster, WorldPosition start, WorldPosition goal, PathfindingContext pathfindingContext)
    {
        if (cluster.Level == 0)
        {
            return this.FindPath(cluster.ClusterWorldRect, start, goal, pathfindingContext);
        }
        byte b = (byte)(cluster.Level - 1);
        return this.FindAbstractPath(cluster.ClusterWorldRect, start, goal, b, pathfindingContext);
    }

    public void Load()
    {
        // Every capacity value is enumerated, so each one is handed to the contact-area and graph
        // builders.
        PathfindingMovementCapacity[] movements = (PathfindingMovementCapacity[])Enum.GetValues(typeof(PathfindingMovementCapacity));
        if (this.numberOfAbstractionLevel == 0)
        {
            return;
        }
        this.worldAbstractions = new IWorldAbstraction[(int)this.numberOfAbstractionLevel];
        WorldLowLevelAbstraction worldLowLevelAbstraction = new WorldLowLevelAbstraction(this.world, this, this.clusterWorldSize);
        this.worldAbstractions[0] = worldLowLevelAbstraction;
        worldLowLevelAbstraction.ComputeClustersContactAreas(movements);
        this.graph = new PathFindingGraph(this.worldAbstractions[0] as WorldLowLevelAbstraction, movements);
        // Level n is built from level n-1, so levels are created in increasing order. With 3
        // levels, this builds levels 1 and 2 after level 0.
        for (byte level = 1; level < this.numberOfAbstractionLevel; level += 1)
        {
            this.worldAbstractions[(int)level] = new WorldAbstraction(this.worldAbstractions[(int)(level - 1)], this.clusterSize);
            this.graph.AddLevelToGraph(this.worldAbstractions[(int)level] as WorldAbstraction, level, movements);
        }
        // Set only once every level exists; the public FindAbstractPath checks this flag.
        this.initialized = true;
    }

    public void Unload()
    {
        // Indexes worldAbstractions once per configured level, so it expects Load to have built
        // all of them.
        for (byte b = 0; b < this.numberOfAbstractionLevel; b += 1)
        {
            this.worldAbstractions[(int)b].Dispose();
        }
        this.worldAbstractions = new IWorldAbstraction[0];
        this.graph = null;
        this.astar = null;
        closedSet.Clear();
        openSet.Clear();
        this.world = null;
        this.initialized = false;
    }

    /// <summary>
    /// Linear scan for the lowest Score. On a tie the earliest entry wins, and an empty list yields
    /// null. For scores 5, 3, 3, the first 3 is returned.
    /// </summary>
    private static PathFindingNode FindMin(List<PathFindingNode> openset)
    {
        PathFindingNode pathFindingNode = null;
        for (int i = 0; i < openset.Count; i++)
        {
            if (pathFindingNode == null || openset[i].Score < pathFindingNode.Score)
            {
                pathFindingNode = openset[i];
            }
        }
        return pathFindingNode;
    }

    private float Heuristic(WorldPosition startNode, WorldPosition goalNode)
    {
        return WorldPosition.GetDistance(startNode, goalNode, this.world.WorldParameters.IsCyclicWorld, this.world.WorldParameters.Columns);
    }

    /// <summary>
    /// Links nodeToConnect to each cluster node that exists at the cluster's level and shares a
    /// movement capacity with the context.
    /// </summary>
    private void ConnectToBorder(PathFindingNode nodeToConnect, Cluster cluster, PathfindingContext pathfindingContext)
    {
        List<PathFindingNode> nodes = cluster.Nodes;
        for (int i = 0; i < nodes.Count; i++)
        {
            PathFindingNode pathFindingNode = nodes[i];
            if (pathFindingNode.Level >= cluster.Level)
            {
                if ((pathfindingContext.MovementCapacities & pathFindingNode.MovementCapacities) != (PathfindingMovementCapacity)0)
                {
                    // Length is measured in both directions, and each edge is added only when its
                    // length is finite, so a one-way route yields a single edge. Each edge is
                    // tagged Intra at the cluster's level.
                    float weigth = cluster.GetPathLengthInCluster(nodeToConnect, pathFindingNode, pathfindingContext.MovementCapacities);
                    if (!float.IsPositiveInfinity(weigth))
                    {
                        nodeToConnect.AddEdge(pathFindingNode, weigth, PathFindingEdge.EdgeType.Intra, cluster.Level, pathfindingContext.MovementCapacities);
                    }
                    weigth = cluster.GetPathLengthInCluster(pathFindingNode, nodeToConnect, pathfindingContext.MovementCapacities);
                    if (!float.IsPositiveInfinity(weigth))
                    {
                        pathFindingNode.AddEdge(nodeToConnect, weigth, PathFindingEdge.EdgeType.Intra, cluster.Level, pathfindingContext.MovementCapacities);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A* over the shared graph. Nodes keep Dist, Score and Previous between searches, so Reset
    /// runs first. The goal test is made when a node is taken from the open set, not when it is
    /// first reached.
    /// </summary>
    private PathfindingResult FindAbstractPath(WorldRect searchZone, PathFindingNode start, PathFindingNode goal, byte level, PathfindingContext pathfindingContext)
    {
        if (this.graph == null)
        {
            return null;
        }
        this.Reset();
        start.Dist = 0f;
        start.Score = start.Dist + this.Heuristic(start.Position, goal.Position);
        openSet.Add(start);
        while (openSet.Count != 0)
        {
            PathFindingNode pathFindingNode = HierarchicalPathfindingAStar.FindMin(openSet);
            if (pathFindingNode == null)
            {
                return null;
            }
            if (pathFindingNode == goal)
            {
                return new PathfindingResult(this.world, this, start, goal, pathfindingContext, (PathfindingFlags)0);
            }
            openSet.Remove(pathFindingNode);
            closedSet.Add(pathFindingNode);
            for (int i = 0; i < pathFindingNode.Edges.Count; i++)
            {
                bool shouldUpdate = false;
                // An edge is followed only when all of these hold. It belongs to this level or a
                // lower one and shares a capacity with the context. Its destination exists at this
                // level, shares a capacity, lies inside searchZone and is not closed. Its weight
                // is finite.
                if (pathFindingNode.Edges[i].Level <= level)
                {
                    if ((pathfindingContext.MovementCapacities & pathFindingNode.Edges[i].MovementCapacity) != (PathfindingMovementCapacity)0)
                    {
                        PathFindingNode destination = pathFindingNode.Edges[i].Destination;
                        if (destination.Level >= level)
                        {
                            if ((pathfindingContext.MovementCapacities & destination.MovementCapacities) != (PathfindingMovementCapacity)0)
                            {
                                if (searchZone.Contains(destination.Position, this.world.WorldParameters))
                                {
                                    if (!closedSet.Contains(destination))
                                    {
                                        float weigth = pathFindingNode.Edges[i].Weigth;
                                        if (!float.IsPositiveInfinity(weigth))
                                        {
                                            // Example: a node with Dist 4 and an edge of weight 3
                                            // gives 7. A destination already open with Dist 9
                                            // becomes Dist 7 with Score 7 plus its heuristic. One
                                            // with Dist 7 or less is left as it is.
                                            float newDist = pathFindingNode.Dist + weigth;
                                            if (!openSet.Contains(destination))
                                            {
                                                openSet.Add(destination);
                                                shouldUpdate = true;
                                            }
                                            else if (newDist < destination.Dist)
                                            {
                                                shouldUpdate = true;
                                            }
                                            else
                                            {
                                                shouldUpdate = false;
                                            }
                                            if (shouldUpdate)
                                            {
                                                destination.Previous = pathFindingNode;
                                                destination.Dist = newDist;
                                                destination.Score = destination.Dist + this.Heuristic(destination.Position, goal.Position);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        // Reached when the open set empties before the goal is chosen, meaning no allowed route
        // exists.
        return null;
    }

    /// <summary>
    /// Wires the node into the cluster holding its position at each level from 0 to maximumLevel,
    /// and adds it to the graph's node list once per level. ConnectToBorder runs before the node
    /// joins the cluster, so the node gets no edge to itself.
    /// </summary>
    private void InsertNode(PathFindingNode node, byte maximumLevel, PathfindingContext pathfindingContext)
    {
        for (byte b = 0; b <= maximumLevel; b += 1)
        {
            node.MovementCapacities = pathfindingContext.MovementCapacities;
            Cluster cluster = this.FindCluster(node.Position, b);
            this.ConnectToBorder(node, cluster, pathfindingContext);
            cluster.Nodes.Add(node);
            this.graph.Nodes.Add(node);
        }
        // With Level set to maximumLevel, the search's destination check accepts this node at the
        // searched level.
        node.Level = maximumLevel;
    }

    /// <summary>
    /// Drops every edge from the cluster's nodes at its level to nodeToRemove. Edges are walked
    /// from the end so that RemoveAt does not skip the next one.
    /// </summary>
    private void RemoveFromBorder(PathFindingNode nodeToRemove, Cluster cluster)
    {
        List<PathFindingNode> nodes = cluster.Nodes;
        for (int i = 0; i < nodes.Count; i++)
        {
            PathFindingNode pathFindingNode = nodes[i];
            if (pathFindingNode.Level >= cluster.Level)
            {
                for (int j = pathFindingNode.Edges.Count - 1; j >= 0; j--)
                {
                    if (pathFindingNode.Edges[j].Destination == nodeToRemove)
                    {
                        pathFindingNode.Edges.RemoveAt(j);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Undoes InsertNode level by level. List.Remove takes the first match, so removing once per
    /// level clears each of the graph entries added once per level.
    /// </summary>
    private void RemoveNode(PathFindingNode node, byte maximumLevel)
    {
        for (byte b = 0; b <= maximumLevel; b += 1)
        {
            Cluster cluster = this.FindCluster(node.Position, b);
            this.RemoveFromBorder(node, cluster);
            cluster.Nodes.Remove(node);
            this.graph.Nodes.Remove(node);
        }
    }

    /// <summary>
    /// Resets the graph's nodes and empties the shared lists before each abstract search.
    /// </summary>
    private void Reset()
    {
        this.graph.ResetNodes();
        closedSet.Clear();
        openSet.Clear();
    }
}
