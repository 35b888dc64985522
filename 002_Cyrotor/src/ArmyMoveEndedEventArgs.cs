/*
 * Passes the army whose move ended, with its start and end positions, to event handlers.
 */
using System;

public class ArmyMoveEndedEventArgs : EventArgs
{
	public ArmyMoveEndedEventArgs(Army army, WorldPosition from, WorldPosition to)
	{
        this.Army = army;
        this.From = from;
        this.To = to;
	}

	public Army Army { get; set; }

	public WorldPosition From { get; set; }

	public WorldPosition To { get; set; }
}
