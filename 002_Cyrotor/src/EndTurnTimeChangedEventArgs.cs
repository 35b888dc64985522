/*
 * Event data carrying an end-turn time and a timer duration, both set once at construction.
 */
using System;

public class EndTurnTimeChangedEventArgs : EventArgs
{
	public EndTurnTimeChangedEventArgs(double endturnTime, double endTurnTimerDuration)
	{
		this.EndTurnTime = endturnTime;
		this.EndTurnTimerDuration = endTurnTimerDuration;
	}

	public double EndTurnTime { get; private set; }

	public double EndTurnTimerDuration { get; private set; }
}
