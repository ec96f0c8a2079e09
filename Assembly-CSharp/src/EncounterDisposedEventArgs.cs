/*
 * Event data carrying the GUID of an encounter that was disposed.
 */
using System;

public class EncounterDisposedEventArgs : EventArgs
{
	public EncounterDisposedEventArgs(ulong encounterGUID)
	{
		this.EncounterGUID = encounterGUID;
	}

	public ulong EncounterGUID { get; private set; }
}
