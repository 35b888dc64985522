using System;

/// <summary>
/// The world path used for local movement computation has changed.
/// </summary>
public class ArmyWorldPathChangeEventArgs : EventArgs
{
	public ArmyWorldPathChangeEventArgs(Army army, WorldPath worldPath, double estimatedTimeOfArrival)
	{
		this.Army = army;
		this.WorldPath = worldPath;
		this.EstimatedTimeOfArrival = estimatedTimeOfArrival;
	}
	public Army Army { get; private set; }
	public WorldPath WorldPath { get; private set; }
	/// <summary>
	/// Unlike the other members, this one has a public setter, so handlers can change the arrival
	/// estimate.
	/// </summary>
	public double EstimatedTimeOfArrival { get; set; }
}
