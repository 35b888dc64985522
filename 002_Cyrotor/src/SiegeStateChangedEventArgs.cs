/*
 * Carries a siege state change: the attacking army, the city and the new boolean state. All three
 * are set once in the constructor and are read-only from outside.
 */
using System;

public class SiegeStateChangedEventArgs : EventArgs
{
	public SiegeStateChangedEventArgs(Army attacker, City city, bool newState)
	{
		this.Attacker = attacker;
		this.City = city;
		this.NewState = newState;
	}
	public Army Attacker
	{
		get;
		private set;
	}
	public City City
	{
		get;
		private set;
	}
	public bool NewState
	{
		get;
		private set;
	}
}
