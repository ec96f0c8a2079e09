/// <summary>
/// Exposes the PathfindingContext that pathfinding queries take through this provider.
/// </summary>
public interface IPathfindingContextProvider
{
    PathfindingContext Context { get; }
}
