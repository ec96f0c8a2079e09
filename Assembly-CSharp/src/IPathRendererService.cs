/*
 * Draws a WorldPath from a current position, updates that position, and removes one path or clears
 * them all.
 */
using Cyrotor.Unity.Framework;

public interface IPathRendererService : IService
{
    void RenderPath(WorldPath worldPath, WorldPosition currentPosition);

    void RefreshCurrentPosition(WorldPath worldPath, WorldPosition newCurrentPosition);

    void RemovePath(WorldPath worldPath);

    void Clear();
}
