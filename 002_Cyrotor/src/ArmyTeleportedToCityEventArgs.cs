/*
 * Event data naming an army and the city it was teleported to.
 */
using System;

public class ArmyTeleportedToCityEventArgs : EventArgs
{
	public ArmyTeleportedToCityEventArgs(Army army, City city)
	{
		this.Army = army;
		this.City = city;
	}
	public Army Army { get; private set; }
	public City City { get; private set; }
}
