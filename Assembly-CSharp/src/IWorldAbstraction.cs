/*
 * Disposable world abstraction at one level, with a 2-D cluster grid, hierarchical A* pathfinding
 * and position-to-cluster lookup.
 */
using System;

public interface IWorldAbstraction : IDisposable
{
    HierarchicalPathfindingAStar HierarchicalPathfinding { get; }

    Cluster[,] Clusters { get; }

    World World { get; }

    byte Level { get; }

    short ClusterWorldSize { get; }

    Cluster GetClusterFromWorldPosition(WorldPosition position);
}
