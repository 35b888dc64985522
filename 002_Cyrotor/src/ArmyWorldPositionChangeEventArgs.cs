/*
 * Passes an army and its new world position to event handlers, along with an estimated time of
 * arrival and a flag telling whether the move is a teleport; only the three constructors set these
 * values.
 */
using System;

public class ArmyWorldPositionChangeEventArgs : EventArgs
{
	public Army Army { get; private set; }

	public WorldPosition WorldPosition { get; private set; }

	public double EstimatedTimeOfArrival { get; private set; }

	public bool IsATeleport { get; private set; }

	/// <summary>
	/// EstimatedTimeOfArrival keeps its default of 0 here and in the teleport constructor; only the
	/// second constructor sets it.
	/// </summary>
	public ArmyWorldPositionChangeEventArgs(Army army, WorldPosition worldPosition)
	{
		Army = army;
		WorldPosition = worldPosition;
		IsATeleport = false;
	}

	public ArmyWorldPositionChangeEventArgs(Army army, WorldPosition worldPosition, double estimatedTimeOfArrival)
	{
		Army = army;
		WorldPosition = worldPosition;
		EstimatedTimeOfArrival = estimatedTimeOfArrival;
		IsATeleport = false;
	}

	public ArmyWorldPositionChangeEventArgs(Army army, WorldPosition worldPosition, bool shouldTeleport)
	{
		Army = army;
		WorldPosition = worldPosition;
		IsATeleport = shouldTeleport;
	}
}
