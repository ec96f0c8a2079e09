/*
 * Event data for the start of an encounter's targeting phase. It carries the encounter, the round
 * report and the phase's end time as a double, all set once by the constructor.
 */
using System;


public class TargetingPhaseStartEventArgs : EventArgs
{
	public Encounter Encounter
	{
		get;
		private set;
	}

	public RoundReport Report
	{
		get;
		private set;
	}

	public double TargetingPhaseEndTime
	{
		get;
		private set;
	}

	public TargetingPhaseStartEventArgs(Encounter encounter, RoundReport report, double endTime)
	{
		this.Encounter = encounter;
		this.Report = report;
		this.TargetingPhaseEndTime = endTime;
	}
}
