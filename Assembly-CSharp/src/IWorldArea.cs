/// <summary>
/// Pathfinding area that lists its world and virtual positions and tests intersection or adjacency
/// with other areas.
/// </summary>
public interface IWorldArea : IPathfindingArea
{
    WorldPosition[] GetWorldPositions(WorldParameters worldParameters);

    WorldPosition[] GetVirtualWorldPositions();

    bool Intersects(IWorldArea otherArea, WorldParameters worldParameters);

    bool IsAdjacent(IWorldArea otherArea, WorldParameters worldParameters);
}
