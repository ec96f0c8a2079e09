/*
 * Builds one level above an existing abstraction, where each cluster spans clusterSize by
 * clusterSize lower clusters. Its tile width is therefore the product of the two sizes, and its
 * level is one higher. The constructor first lays out the cluster grid, then gathers entrances
 * from the lower level. It keeps only the lower contact areas whose Output cluster lies outside
 * the enclosing higher cluster. The lower level must already have its contact areas filled in,
 * because this level only reads and filters them.
 */
using System;
using Cyrotor;
using Cyrotor.Diagnostics;
using Diagnostics = Cyrotor.Diagnostics;

[Diagnostics.Tag("Pathfinding")]
public class WorldAbstraction : IDisposable, IWorldAbstraction
{
    #region Fields

    /// <summary>
    /// The constructor overwrites this default, and the value feeds only the ClusterWorldSize
    /// product.
    /// </summary>
    private short clusterSize = 2;

    #endregion

    #region Properties

    public HierarchicalPathfindingAStar HierarchicalPathfinding { get; private set; }
    public Cluster[,] Clusters { get; private set; }
    public World World { get; private set; }
    public short ClusterWorldSize { get; private set; }

    public byte Level { get; private set; }

    #endregion

    #region Constructors and Finalizer

    public WorldAbstraction(IWorldAbstraction worldAbstraction, short clusterSize)
    {
        this.HierarchicalPathfinding = worldAbstraction.HierarchicalPathfinding;
        this.World = worldAbstraction.World;
        this.clusterSize = clusterSize;
        // For example, a lower size of 8 with clusterSize 2 gives 16 tiles per cluster. A product
        // above 32767 wraps when cast to short.
        this.ClusterWorldSize = (short)(clusterSize * worldAbstraction.ClusterWorldSize);
        // A level above 255 wraps when cast to byte.
        this.Level =(byte)( worldAbstraction.Level + 1);
        this.Clusters = null;
        this.BuildClusters(worldAbstraction);

        this.BuildEntrances(worldAbstraction);
    }

    ~WorldAbstraction()
    {
        Dispose(false);
    }

    #endregion

    #region Methods

    public Cluster GetClusterFromWorldPosition(WorldPosition position)
    {
        int clusterRow =    position.Row / this.ClusterWorldSize;
        int clusterColumn = position.Column / this.ClusterWorldSize;
        return this.Clusters[clusterRow, clusterColumn];
    }

    public void Dispose()
    {
        this.Dispose(true);
    }

    #endregion

    #region Protected Methods

    protected virtual void Dispose(bool disposing)
    {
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

    private void BuildClusters(IWorldAbstraction worldAbstraction)
    {
        // This rounds up exactly like the lowest level. For example, 30 rows with a cluster width
        // of 16 give 2 cluster rows.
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
                Clusters[row, column] = new Cluster(this.World, 
                    this.HierarchicalPathfinding, 
                    row, 
                    column, 
                    this.ClusterWorldSize, 
                    this.Level);
            }
        }
    }

    private void BuildEntrances(IWorldAbstraction worldAbstraction)
    {
        if(this.Clusters == null)
            return;

        foreach(Cluster cluster in this.Clusters)
        {
            // Every lower cluster is tested against every higher cluster, so the cost grows with
            // the product of the two cluster counts.
            foreach(Cluster lowLevelCluster in worldAbstraction.Clusters)
            {
                // if lowLevelCluster is inside
                if(cluster.IsInCluster(lowLevelCluster) == true)
                {
                    for(int index = 0; index < lowLevelCluster.ClusterContactAreas.Count; index++)
                    {
                        // A contact area between two lower clusters inside the same higher cluster
                        // is internal and is dropped. For example, with clusterSize 2, the contact
                        // from lower [0,1] to [0,0] stays out of higher [0,0], but the contact
                        // from [0,1] to [0,2] is kept.
                        if(cluster.IsInCluster(lowLevelCluster.ClusterContactAreas[index].Output.Cluster) == false)
                            cluster.ClusterContactAreas.Add(lowLevelCluster.ClusterContactAreas[index]);
                    }
                }
            }
        }
    }
    #endregion
}
