/*
 * Builds the lowest level of clusters as soon as it is constructed: a grid of squares, each
 * ClusterWorldSize tiles wide, that covers the whole world map. The clusters have no entrances
 * until ComputeClustersContactAreas runs for a given set of movement capacities. After that,
 * GetClusterFromWorldPosition maps a tile to its cluster, and Dispose disposes every cluster and
 * drops the shared references.
 */
using System;
using Cyrotor;
using Cyrotor.Diagnostics;
using Diagnostics = Cyrotor.Diagnostics;

[Diagnostics.Tag("Pathfinding")]
public class WorldLowLevelAbstraction : IDisposable, IWorldAbstraction
{
    #region Properties

    public HierarchicalPathfindingAStar HierarchicalPathfinding { get; private set; }
    public Cluster[,] Clusters { get; private set; }
    public World World { get; private set; }
    public byte Level { get; private set; }
    public short ClusterWorldSize { get; private set; }

    #endregion

    #region Constructors and Finalizer

    public WorldLowLevelAbstraction(World world, HierarchicalPathfindingAStar hierarchicalPathfinding, short clusterWorldSize)
    {
        this.HierarchicalPathfinding = hierarchicalPathfinding;
        this.World = world;
        this.ClusterWorldSize = clusterWorldSize;
        this.Level = 0;
        this.Clusters = null;
        this.CreateClusters();
    }

    ~WorldLowLevelAbstraction()
    {
        Dispose(false);
    }

    #endregion

    #region Methods

    public void ComputeClustersContactAreas(PathfindingMovementCapacity[] movementCapacities)
    {
        if(this.Clusters == null)
            return;

        foreach(Cluster cluster in this.Clusters)
        {
            cluster.ClearEntrances();
            cluster.ComputeClusterGates(movementCapacities);
        }

        // This is a separate second pass, so every cluster has cleared its entrances and
        // recomputed its gates before any cluster's ComputeClusterContactAreas is called.
        foreach(Cluster cluster in this.Clusters)
            cluster.ComputeClusterContactAreas();
    }

    public void Dispose()
    {
        this.Dispose(true);
    }

    public Cluster GetClusterFromWorldPosition(WorldPosition position)
    {
        // Integer division picks the cluster, so the position must lie inside the map. For
        // example, with ClusterWorldSize 8, row 19 and column 5 give cluster [2, 0].
        int clusterRow = 	position.Row / this.ClusterWorldSize;
        int clusterColumn = position.Column / this.ClusterWorldSize;
        return this.Clusters[clusterRow, clusterColumn];
    }

    #endregion

    #region Protected Methods

    protected virtual void Dispose(bool disposing)
    {
        // Clusters is replaced by an empty array afterwards, so a second Dispose call loops over
        // nothing.
        if(disposing && this.Clusters != null)
        {
            foreach(Cluster cluster in this.Clusters)
                cluster.Dispose();
        }

        this.Clusters = new Cluster[0, 0];
        this.HierarchicalPathfinding = null;
        this.World = null;
    }
        
    #endregion

    #region Private Methods

    private void CreateClusters()
    {
        // The count rounds up so that a partial strip at the map edge still gets clusters. For
        // example, 30 rows with size 8 give 3 full cluster rows plus 1 more for rows 24 to 29.
        int nbRowsClusters = this.World.WorldParameters.Rows / this.ClusterWorldSize;

        if((this.World.WorldParameters.Rows % this.ClusterWorldSize) != 0)
            nbRowsClusters++;

        int nbColumnsClusters = this.World.WorldParameters.Columns / this.ClusterWorldSize;

        if((this.World.WorldParameters.Columns % this.ClusterWorldSize) != 0)
            nbColumnsClusters++;

        this.Clusters = new Cluster[nbRowsClusters, nbColumnsClusters];

        for(short row = 0; row < nbRowsClusters; row++)
        {
            for(short column = 0; column < nbColumnsClusters; column++)
			{
				Clusters[row, column] = new Cluster(this.World, this.HierarchicalPathfinding, row, column, this.ClusterWorldSize, 0);
			}
        }
    }
    #endregion
}
