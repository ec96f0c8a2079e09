/*
 * Pathfinding service that finds a path between two positions, or a location reached from a start
 * under a stop predicate, and answers tile and transition costs, passability and stopability. Most
 * queries come in two forms: one driven by an IPathfindingContextProvider, sometimes with a
 * PathfindingWorldContext, and one driven by a bare PathfindingMovementCapacity. Readiness is
 * exposed through IsReady and announced by the PathfindingServiceReady event.
 */
using System;
using Cyrotor.Unity.Framework;

public interface IPathfindingService : IService
{
    /// <summary>
    /// Raised with plain EventArgs and paired with IsReady for callers that need the service ready.
    /// </summary>
    event EventHandler<EventArgs> PathfindingServiceReady;

    bool IsReady { get; }

    /// <summary>
    /// searchArea defaults to null and flags to default(PathfindingFlags), which is the zero value
    /// of that type.
    /// </summary>
    PathfindingResult FindLocation(IPathfindingContextProvider pathfindingContextProvider, WorldPosition start, PathfindingAStar.StopPredicate stopPredicate, IPathfindingArea searchArea = null, PathfindingFlags flags = default(PathfindingFlags));

    /// <summary>
    /// Every argument after goal is optional: request mode and flags default to their zero values,
    /// and world context and stop predicate default to null.
    /// </summary>
    PathfindingResult FindPath(IPathfindingContextProvider pathfindingContextProvider, WorldPosition start, WorldPosition goal, PathfindingManager.RequestMode requestMode = default(PathfindingManager.RequestMode), PathfindingWorldContext worldContext = null, PathfindingFlags flags = default(PathfindingFlags), PathfindingAStar.StopPredicate stopPredicate = null);

    /// <summary>
    /// Tile cost needs only a position and a movement capacity, with no context provider.
    /// </summary>
    float GetTileCost(WorldPosition position, PathfindingMovementCapacity movementCapacity);

    float GetTransitionCost(WorldPosition start, WorldPosition goal, IPathfindingContextProvider pathfindingContextProvider, PathfindingFlags flags = default(PathfindingFlags), PathfindingWorldContext worldContext = null);

    float GetTransitionCost(WorldPosition start, WorldPosition goal, PathfindingMovementCapacity movementCapacity, PathfindingFlags flags = default(PathfindingFlags));

    bool IsTransitionPassable(WorldPosition start, WorldPosition goal, PathfindingMovementCapacity movementCapacity, PathfindingFlags flags = default(PathfindingFlags));

    bool IsTransitionPassable(WorldPosition start, WorldPosition goal, IPathfindingContextProvider pathfindingContextProvider, PathfindingFlags flags = default(PathfindingFlags), PathfindingWorldContext worldContext = null);

    bool IsTilePassable(WorldPosition tilePosition, IPathfindingContextProvider pathfindingContextProvider, PathfindingFlags flags = default(PathfindingFlags));

    bool IsTilePassable(WorldPosition tilePosition, PathfindingMovementCapacity movementCapacity, PathfindingFlags flags = default(PathfindingFlags));

    /// <summary>
    /// Only the context-provider overload accepts an additional PathfindingRule, which defaults to
    /// null.
    /// </summary>
    bool IsTileStopable(WorldPosition tilePosition, IPathfindingContextProvider pathfindingContextProvider, PathfindingFlags flags = default(PathfindingFlags), PathfindingRule additionalRule = null);

    bool IsTileStopable(WorldPosition tilePosition, PathfindingMovementCapacity movementCapacity, PathfindingFlags flags = default(PathfindingFlags));
}
