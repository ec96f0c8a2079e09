/*
 * Describes a service holding game entities keyed by GUID. Callers can look entities up, enumerate
 * them, create new GUIDs, find entities at a world position, and subscribe to an event about
 * repository changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

public interface IGameEntityRepositoryService : IEnumerable<IGameEntity>, IRepositoryService<IGameEntity>, IService, IEnumerable, IEnumerable<KeyValuePair<ulong, IGameEntity>>
{
    event EventHandler<GameEntityRepositoryChangeEventArgs> GameEntityRepositoryChange;

    int Count { get; }

    IEnumerator GameEntities { get; }

    IGameEntity this[GameEntityGUID guid] { get; }

    bool Contains(GameEntityGUID guid);

    GameEntityGUID GenerateGUID();

    IEnumerable<IGameEntityWithWorldPosition> GetEntitiesAtWorldPositionAsEnumerable(WorldPosition worldPosition);

    void Swap(IGameEntity newGameEntity);

    /// <summary>
    /// TryGetValue and Contains report a missing GUID as false, unlike the indexer.
    /// </summary>
    bool TryGetValue(GameEntityGUID guid, out IGameEntity gameEntity);

    bool TryGetValue<T>(GameEntityGUID guid, out T gameEntity) where T : class, IGameEntity;

    void Unregister(GameEntityGUID guid);
}
