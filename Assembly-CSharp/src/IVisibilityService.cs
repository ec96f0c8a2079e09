/*
 * Game visibility service that tracks explored and visible world positions per empire and answers
 * line-of-sight obstruction from an observer at a given height. It lists line-of-sight entities
 * and raises VisibilityRefreshed.
 */
using System.Collections.ObjectModel;
using Cyrotor.Unity.Framework;

public interface IVisibilityService : IService
{
    event VisibilityRefreshedEventHandler VisibilityRefreshed;

    ReadOnlyCollection<IGameEntityWithLineOfSight> LineOfSightEntities { get; }

    bool IsWorldPositionExploredFor(WorldPosition worldPosition, Empire empire);

    bool IsWorldPositionObstructingVision(WorldPosition observerPosition, WorldPosition tilePosition, int observerHeight);

    /// <summary>
    /// Takes an int of bits instead of the single Empire used by IsWorldPositionVisibleFor.
    /// </summary>
    bool IsWorldPositionVisible(WorldPosition worldPosition, int bits);

    bool IsWorldPositionVisibleFor(WorldPosition worldPosition, Empire empire);

    void SetWorldPositionAsExplored(WorldPosition worldPosition, Empire empire);

    void SetWorldPositionAsVisible(WorldPosition worldPosition, Empire empire);

    /// <summary>
    /// Signals a visibility change for one empire.
    /// </summary>
    void NotifyVisibilityHasChanged(Empire empire);
}
