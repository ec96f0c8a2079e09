/// <summary>
/// Builds, once in the constructor, a fixed list of world tiles around a center along a forward
/// orientation, and answers membership and enumeration from that list. The other area queries throw
/// NotSupportedException. The tiles form columns stepped forward: a start column, then the same
/// number of columns on each side of it. Positions outside the world are dropped.
/// </summary>
public class BattleArea : IPathfindingArea, IWorldArea
{
    private System.Collections.Generic.List<WorldPosition> tiles;

    public BattleArea(WorldPosition center, WorldOrientation forward, int depth, int width, WorldParameters worldParameters)
    {
        // Orientation three rotation steps from forward; the start column is offset from the
        // center along it by depth - 1 tiles.
        WorldOrientation right = forward.Rotate(3);
        this.tiles = new System.Collections.Generic.List<WorldPosition>(2 * depth * (2 * width + 1));
        WorldPosition position = WorldPosition.GetNeighbourTile(center, right, depth - 1);
        // Start column: 2 * depth tiles, stepping u tiles forward from the offset position.
        // Results that GetValidPosition marks invalid are skipped, so the list can hold fewer
        // tiles near the world edge.
        for (int u = 0; u < 2 * depth; u++)
        {
            WorldPosition upNeighbour = WorldPosition.GetValidPosition(WorldPosition.GetNeighbourTile(position, forward, u), worldParameters);
            if (!upNeighbour.IsValid)
            {
                continue;
            }
            this.tiles.Add(upNeighbour);
        }
        WorldPosition tempPosition = position;
        // Builds width columns on one side. Each column starts one tile from the previous column's
        // start, alternating Rotate(2) and Rotate(1) so the start line zig-zags, and column
        // lengths alternate between 2 * depth + 1 and 2 * depth tiles. Example with depth 2 and
        // width 1: the start column has 4 tiles and each side gets one column of 5, so up to 14
        // tiles.
        for (int v = 0; v < width; v++)
        {
            WorldOrientation backward = (v % 2 == 0) ? forward.Rotate(2) : forward.Rotate(1);
            int backwardNeighbourCount = (v % 2 == 0) ? 2 * depth + 1 : 2 * depth;
            WorldPosition backwardLocalNeighbour = WorldPosition.GetNeighbourTile(tempPosition, backward, 1);
            tempPosition = backwardLocalNeighbour;
            for (int u = 0; u < backwardNeighbourCount; u++)
            {
                WorldPosition upNeighbour = WorldPosition.GetValidPosition(WorldPosition.GetNeighbourTile(backwardLocalNeighbour, forward, u), worldParameters);
                if (!upNeighbour.IsValid)
                {
                    continue;
                }
                this.tiles.Add(upNeighbour);
            }
        }
        tempPosition = position;
        // Mirrors the previous loop on the other side, using Rotate(-2) and Rotate(-1) and
        // restarting from the same start position.
        for (int v = 0; v < width; v++)
        {
            WorldOrientation backward = (v % 2 == 0) ? forward.Rotate(-2) : forward.Rotate(-1);
            int backwardNeighbourCount = (v % 2 == 0) ? 2 * depth + 1 : 2 * depth;
            WorldPosition backwardLocalNeighbour = WorldPosition.GetNeighbourTile(tempPosition, backward, 1);
            tempPosition = backwardLocalNeighbour;
            for (int u = 0; u < backwardNeighbourCount; u++)
            {
                WorldPosition upNeighbour = WorldPosition.GetValidPosition(WorldPosition.GetNeighbourTile(backwardLocalNeighbour, forward, u), worldParameters);
                if (!upNeighbour.IsValid)
                {
                    continue;
                }
                this.tiles.Add(upNeighbour);
            }
        }
    }

    /// <summary>
    /// Linear search using WorldPosition equality; worldParameters is not used.
    /// </summary>
    public bool Contains(WorldPosition positionInWorldReference, WorldParameters worldParameters)
    {
        return this.tiles.Contains(positionInWorldReference);
    }

    public bool Contains(IWorldArea otherArea, WorldParameters worldParameters)
    {
        throw new System.NotSupportedException();
    }

    /// <summary>
    /// Returns a new array, so callers cannot change the stored tile list through it.
    /// </summary>
    public WorldPosition[] GetWorldPositions(WorldParameters worldParameters)
    {
        return this.tiles.ToArray();
    }

    public WorldPosition[] GetVirtualWorldPositions()
    {
        throw new System.NotSupportedException();
    }

    public bool Intersects(IWorldArea otherArea, WorldParameters worldParameters)
    {
        throw new System.NotSupportedException();
    }

    public bool IsAdjacent(IWorldArea otherArea, WorldParameters worldParameters)
    {
        throw new System.NotSupportedException();
    }
}
