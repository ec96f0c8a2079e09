/*
 * Event data naming the kind of change made to the encounter repository and the GUID of the
 * encounter concerned. Both are fixed at construction.
 */
using System;


public class EncounterRepositoryChangeEventArgs : EventArgs
{
	public EncounterRepositoryChangeAction Action
	{
		get;
		private set;
	}

	public ulong EncounterGUID
	{
		get;
		private set;
	}

	public EncounterRepositoryChangeEventArgs(EncounterRepositoryChangeAction action, ulong encounterGUID)
	{
		this.Action = action;
		this.EncounterGUID = encounterGUID;
	}
}
