/*
 * Event data pairing an encounter with the state it has entered. Both are set by the constructor.
 */
using System;


public class EncounterStateChangeEventArgs : EventArgs
{
	public Encounter Encounter
	{
		get;
		private set;
	}

	public EncounterState EncounterState
	{
		get;
		private set;
	}

	public EncounterStateChangeEventArgs(Encounter encounter, EncounterState encounterState)
	{
		this.Encounter = encounter;
		this.EncounterState = encounterState;
	}
}
