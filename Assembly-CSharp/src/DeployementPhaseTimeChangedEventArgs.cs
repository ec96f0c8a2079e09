/*
 * Event data holding a deployment phase time value, set once in the constructor.
 */
using System;

public class DeployementPhaseTimeChangedEventArgs : EventArgs
{
	public Encounter.PhaseTime DeployementPhaseTime { get; private set; }

	public DeployementPhaseTimeChangedEventArgs(Encounter.PhaseTime deployementPhaseTime)
	{
		this.DeployementPhaseTime = deployementPhaseTime;
	}
}
