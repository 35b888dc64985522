using System;

/// <summary>
/// Carries the village that dissented from its minor empire.
/// </summary>
public class VillageDissentEventArgs : EventArgs
{
	public VillageDissentEventArgs(Village village)
	{
		this.Village = village;
	}

	public Village Village { get; private set; }
}
