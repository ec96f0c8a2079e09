/*
 * Event data naming the attacking army, the city and its new siege state flag, all set once in the
 * constructor.
 */
using System;

public class SiegeStateChangedEventArgs : EventArgs
{
	public SiegeStateChangedEventArgs(Army attacker, City city, bool newState)
	{
		this.Attacker = attacker;
		this.City = city;
		NewState = newState;
	}
	public Army Attacker { get; private set; }
	public City City { get; private set; }
	public bool NewState { get; private set; }
}
