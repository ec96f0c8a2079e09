/*
 * Keeps world positions that can be added or removed singly or in batches, cleared at once, and
 * turned into a WorldArea.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

public interface IResourceRendererService : IService
{
    void Add(WorldPosition worldPosition);

    void Add(IEnumerable<WorldPosition> collection);

    void Clear();

    WorldArea FromPositionsToWorldArea();

    void Remove(WorldPosition worldPosition);

    void Remove(IEnumerable<WorldPosition> collection);
}
