/*
 * Unit container that is itself a game entity, holding standard units and a hero, with slot
 * counts, an empire and an encounter. Units are added, removed by instance or GUID, or cleared,
 * while the hero is set separately. Events report hero, encounter and standard-unit collection
 * changes. Encounter hooks cover joining as a contender, updating life afterward and cleaning up.
 */
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

public interface IGarrison : IGameEntity
{
    event EventHandler<HeroChangeEventArgs> HeroChange;

    event EventHandler<EventArgs> EncounterChange;

    event System.ComponentModel.CollectionChangeEventHandler StandardUnitCollectionChange;

    int CurrentUnitSlot { get; }

    Encounter Encounter { get; }

    Empire Empire { get; }

    bool IsInEncounter { get; }

    bool IsEmpty { get; }

    Unit Hero { get; }

    int MaximumUnitSlot { get; }

    ReadOnlyCollection<Unit> StandardUnits { get; }

    IEnumerable<Unit> Units { get; }

    int UnitsCount { get; }

    void AddUnit(Unit unit);

    void UpdateLifeAfterEncounter(Encounter encounter);
    void CleanAfterEncounter(Encounter encounter);

    void ClearUnits();

    bool RemoveUnit(Unit unit);

    bool RemoveUnit(GameEntityGUID guid);

    void JoinEncounterAsContender(Encounter encounter);

    void SetHero(Unit hero);
}
