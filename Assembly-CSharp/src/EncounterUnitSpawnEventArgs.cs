/*
 * Event data holding the encounter unit concerned, set once in the constructor.
 */
using System;

public class EncounterUnitSpawnEventArgs : EventArgs
{
	public EncounterUnit EncounterUnit { get; private set; }

	public EncounterUnitSpawnEventArgs(EncounterUnit encounterUnit)
	{
		this.EncounterUnit = encounterUnit;
	}
}
