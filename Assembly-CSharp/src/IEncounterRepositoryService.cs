/*
 * Encounter repository service that is enumerable and indexed by GUID. It offers a count,
 * containment and TryGetValue lookups, clearing, and unregistering by entity or GUID. It raises a
 * change event and a disposed event, has OnEncounterDisposed taking a raw ulong GUID, and reports
 * whether an empire index is involved in an encounter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

public interface IEncounterRepositoryService : IEnumerable<Encounter>, IService, IEnumerable, IRepositoryService<Encounter>
{
    event EventHandler<EncounterRepositoryChangeEventArgs> EncounterRepositoryChange;

    event EventHandler<EncounterDisposedEventArgs> EncounterDisposed;

    int Count { get; }

    IGameEntity this[GameEntityGUID guid] { get; }

    void Clear();

    bool Contains(GameEntityGUID guid);

    void OnEncounterDisposed(ulong gameEntityGuid);

    bool TryGetValue(GameEntityGUID guid, out Encounter gameEntity);

    void Unregister(IGameEntity gameEntity);

    void Unregister(GameEntityGUID guid);

    bool EmpireIsInvolvedInEncounter(int empireIndex);
}
