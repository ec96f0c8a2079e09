/*
 * Read side of the diplomatic contract repository. It enumerates ulong-keyed pairs, raises a
 * change event, and offers a count, a GUID indexer, a containment test, a predicate search and
 * TryGetValue. The indexer returns IGameEntity, while TryGetValue gives a typed
 * DiplomaticContract.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

public interface IDiplomaticContractRepositoryService : IService, IEnumerable, IEnumerable<KeyValuePair<ulong, DiplomaticContract>>
{
    event EventHandler<DiplomaticContractRepositoryChangeEventArgs> DiplomaticContractRepositoryChange;

    int Count { get; }

    IGameEntity this[GameEntityGUID guid] { get; }

    bool Contains(GameEntityGUID guid);

    IEnumerable<DiplomaticContract> FindAll(Predicate<DiplomaticContract> match);

    bool TryGetValue(GameEntityGUID guid, out DiplomaticContract gameEntity);
}
