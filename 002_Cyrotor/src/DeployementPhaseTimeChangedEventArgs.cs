/*
 * Event data carrying the new deployment phase time, set once in the constructor.
 */
using System;

public class DeployementPhaseTimeChangedEventArgs : EventArgs
{
	// Constructors
	public DeployementPhaseTimeChangedEventArgs(Encounter.PhaseTime deployementPhaseTime)
	{
		this.DeployementPhaseTime = deployementPhaseTime;
	}

	// Properties
	public Encounter.PhaseTime DeployementPhaseTime { get; private set; }
}
