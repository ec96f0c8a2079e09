/*
 * Event data pairing an encounter with the report of a round update. Both are fixed by the
 * constructor.
 */
using System;
using Cyrotor.Unity.Game;


public class RoundUpdateEventArgs : EventArgs
{
	public Encounter Encounter
	{
		get;
		private set;
	}

	public RoundReport RoundReport
	{
		get;
		private set;
	}

	public RoundUpdateEventArgs(Encounter encounter, RoundReport roundReport)
	{
		this.Encounter = encounter;
		this.RoundReport = roundReport;
	}
}
