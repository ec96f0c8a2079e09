/*
 * Keeps the live encounters keyed by GUID and publishes itself as the encounter repository
 * service. Register and Unregister raise EncounterRepositoryChange with Add or Remove, while
 * EncounterDisposed is raised only when another object calls OnEncounterDisposed.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class EncounterRepository : GameAncillary, IEnumerable<Encounter>, IEncounterRepositoryService
{
	public event EventHandler<EncounterRepositoryChangeEventArgs> EncounterRepositoryChange;

	public event EventHandler<EncounterDisposedEventArgs> EncounterDisposed;

	IEnumerator<Encounter> IEnumerable<Encounter>.GetEnumerator()
	{
		foreach (Encounter encounter in this.encounters.Values)
			yield return encounter;
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		// The non-generic enumerator yields encounters, like the generic one.
		return this.encounters.Values.GetEnumerator();
	}

	public int Count
	{
		get
		{
			return this.encounters.Count;
		}
	}

	private Dictionary<ulong, Encounter> encounters = new Dictionary<ulong, Encounter>();

	/// <summary>
	/// Throws if the GUID is not registered, since it indexes the dictionary directly; use
	/// TryGetValue or Contains to probe first.
	/// </summary>
	public IGameEntity this[GameEntityGUID guid]
	{
		get
		{
			return this.encounters[guid];
		}
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		serviceContainer.AddService<IEncounterRepositoryService>((IEncounterRepositoryService)this);
		
		yield break;
	}

	/// <summary>
	/// Disposes every encounter and then empties the map, without raising Remove events.
	/// </summary>
	public void Clear()
	{
		foreach (var encounter in this.encounters)
			encounter.Value.Dispose();

		this.encounters.Clear();
	}

	public bool Contains(GameEntityGUID guid)
	{
		return this.encounters.ContainsKey(guid);
	}

	public void Register(Encounter encounter)
	{
		if (encounter == null)
			throw new ArgumentNullException("encounter");

		// Dictionary.Add throws on a GUID that is already registered, so an encounter cannot be
		// registered twice.
		this.encounters.Add(encounter.GUID, encounter);

		this.OnEncounterRepositoryChange(EncounterRepositoryChangeAction.Add, encounter.GUID);
	}

	public bool TryGetValue(GameEntityGUID guid, out Encounter encounter)
	{
		return this.encounters.TryGetValue(guid, out encounter);
	}

	public void Unregister(Encounter encounter)
	{
		if (encounter == null)
			throw new ArgumentNullException("encounter");

		this.Unregister(encounter.GUID);
	}

	public void Unregister(IGameEntity gameEntity)
	{
		if (gameEntity == null)
			throw new ArgumentNullException("gameEntity");

		this.Unregister(gameEntity.GUID);
	}

	/// <summary>
	/// True when any encounter whose state is not BattleHasEnded has a contender belonging to the
	/// given empire index.
	/// </summary>
	public bool EmpireIsInvolvedInEncounter(int empireIndex)
	{
		return this.encounters.Values.Any(e => e.EncounterState != EncounterState.BattleHasEnded && e.Contenders.Any(c => c.Empire.Index == empireIndex));
	}

	public void Unregister(GameEntityGUID guid)
	{
		// The Remove event fires only when the GUID was present, so a second call for the same
		// GUID raises nothing.
		if (this.encounters.Remove(guid))
			this.OnEncounterRepositoryChange(EncounterRepositoryChangeAction.Remove, guid);
	}

	/// <summary>
	/// Raised on request only; the encounter is not removed from the map here.
	/// </summary>
	public void OnEncounterDisposed(ulong gameEntityGuid)
	{
		if (this.EncounterDisposed != null)
			this.EncounterDisposed(this, new EncounterDisposedEventArgs(gameEntityGuid));
	}

	/// <summary>
	/// Empties the map without disposing the encounters or raising events, unlike Clear.
	/// </summary>
	protected override void Releasing()
	{
		base.Releasing();

		this.encounters.Clear();
	}

	private void OnEncounterRepositoryChange(EncounterRepositoryChangeAction action, ulong gameEntityGuid)
	{
		if (this.EncounterRepositoryChange != null)
			this.EncounterRepositoryChange(this, new EncounterRepositoryChangeEventArgs(action, gameEntityGuid));
	}
}
