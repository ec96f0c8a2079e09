/*
 * Collects the tiles tied to one cluster and one movement capacity, added one at a time with
 * AddTile and checked with Contains. IsAdjacent reports whether two gates touch, meaning some pair
 * of their tiles lies at distance exactly 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class ClusterGate
{
    public ClusterGate(Cluster cluster, PathfindingMovementCapacity movementCapacity)
    {
        this.Cluster = cluster;
        this.MovementCapacity = movementCapacity;
        this.Tiles = new List<WorldPosition>();
    }

    public Cluster Cluster { get; private set; }

    public PathfindingMovementCapacity MovementCapacity { get; private set; }

    public List<WorldPosition> Tiles { get; private set; }

    public void AddTile(WorldPosition position)
    {
        // No duplicate check is made, and Contains scans the list linearly.
        this.Tiles.Add(position);
    }

    public bool Contains(WorldPosition position)
    {
        return this.Tiles.Contains(position);
    }

    public bool IsAdjacent(ClusterGate otherEntrance, WorldParameters worldParameters)
    {
        for (int i = 0; i < this.Tiles.Count; i++)
        {
            // Distance uses the world's cyclic flag and column count, so tiles on opposite edges
            // of a wrapping map can count as adjacent. The first touching pair ends the search.
            if (otherEntrance.Tiles.Any((WorldPosition otherPosition) => WorldPosition.GetDistance(this.Tiles[i], otherPosition, worldParameters.IsCyclicWorld, worldParameters.Columns) == 1))
            {
                return true;
            }
        }
        return false;
    }
}
