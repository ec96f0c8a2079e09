/*
 * Event data pairing an encounter unit with a targeting intention; both values are fixed in the
 * constructor.
 */
using System;

public class EncounterUnitTargetingIntentionChangedEventArgs : EventArgs
{
	public EncounterUnit EncounterUnit { get; private set; }

	public UnitTargetingIntention TargetingIntention { get; private set; }

	public EncounterUnitTargetingIntentionChangedEventArgs(EncounterUnit encounterUnit, UnitTargetingIntention intention)
	{
		this.EncounterUnit = encounterUnit;
		this.TargetingIntention = intention;
	}
}
