/*
 * Holds a boost name and a change action in MapBoostInfo, which ArmyMapBoostChangeEventArgs pairs
 * with the affected army for event handlers.
 */
using System;

public struct MapBoostInfo
{
	public string BoostName;

	public MapBoostChangeAction Action;

	public MapBoostInfo(string name, MapBoostChangeAction action)
	{
		BoostName = name;
		Action = action;
	}
}

public class ArmyMapBoostChangeEventArgs : EventArgs
{
	public ArmyMapBoostChangeEventArgs(Army army, MapBoostInfo mapBoostInfo)
	{
		this.Army = army;
		this.MapBoostInfo = mapBoostInfo;
	}
	public Army Army { get; private set; }
	public MapBoostInfo MapBoostInfo { get; private set; }
}
