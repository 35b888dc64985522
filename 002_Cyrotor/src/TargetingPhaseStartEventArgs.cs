/*
 * Event data for the start of a targeting phase: the encounter, its round report and the phase end
 * time, all fixed when the object is built.
 */
using System;


public class TargetingPhaseStartEventArgs : EventArgs
{
	public TargetingPhaseStartEventArgs(Encounter encounter, RoundReport report, double endTime)
	{
		this.Encounter = encounter;
		this.Report = report;
		this.TargetingPhaseEndTime = endTime;
	}

	
	public Encounter Encounter { get; private set; }

	
	public RoundReport Report { get; private set; }

	
	public double TargetingPhaseEndTime { get; private set; }
}
