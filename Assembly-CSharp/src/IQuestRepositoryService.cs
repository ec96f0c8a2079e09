/*
 * Repository of quests that can be enumerated as quests or as ulong-keyed pairs. It offers GUID
 * lookup, removal by entity or GUID, per-empire enumeration and a change event.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

public interface IQuestRepositoryService : IService, IRepositoryService<Quest>, IEnumerable<KeyValuePair<ulong, Quest>>
{
    event EventHandler<QuestRepositoryChangeEventArgs> QuestRepositoryChange;

    int Count { get; }

    /// <summary>
    /// The indexer returns IGameEntity, while TryGetValue hands back a typed Quest.
    /// </summary>
    IGameEntity this[GameEntityGUID guid] { get; }

    IEnumerable<Quest> AsEnumerable(int empireIndex);

    bool Contains(GameEntityGUID guid);

    bool TryGetValue(GameEntityGUID guid, out Quest gameEntity);

    void Unregister(IGameEntity gameEntity);

    void Unregister(GameEntityGUID guid);
}
