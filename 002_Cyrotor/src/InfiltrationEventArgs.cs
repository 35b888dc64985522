/*
 * Event data naming the hero and the garrison involved in an infiltration, both as entity GUIDs
 * set at construction.
 */
using Cyrotor;
using System;

public class InfiltrationEventArgs : EventArgs
{
	public InfiltrationEventArgs(GameEntityGUID heroGuid, GameEntityGUID garrisonGuid)
	{
		this.HeroGuid = heroGuid;
		this.GarrisonGuid = garrisonGuid;
	}

	public GameEntityGUID HeroGuid { get; set; }

	public GameEntityGUID GarrisonGuid { get; set; }
}
