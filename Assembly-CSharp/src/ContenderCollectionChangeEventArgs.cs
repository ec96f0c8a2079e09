/*
 * Event data for a change to an encounter's contender collection: the kind of change, the
 * encounter and the contender involved. All three are fixed by the constructor.
 */
using System;


public class ContenderCollectionChangeEventArgs : EventArgs
{
	public ContenderCollectionChangeAction Action
	{
		get;
		private set;
	}

	public Contender Contender
	{
		get;
		private set;
	}

	public Encounter Encounter
	{
		get;
		private set;
	}

	public ContenderCollectionChangeEventArgs(ContenderCollectionChangeAction action, Encounter encounter, Contender contender)
	{
		this.Action = action;
		this.Contender = contender;
		this.Encounter = encounter;
	}
}
