/*
 * Event data carrying world positions and orb quantities as two arrays, stored exactly as passed.
 */
using System;

public class OrbChangeEventArgs : EventArgs
{
	public WorldPosition[] WorldPositions { get; private set; }

	public int[] OrbsQuantity { get; private set; }

	public OrbChangeEventArgs(WorldPosition[] worldPositions, int[] orbsQuantity)
	{
		this.WorldPositions = worldPositions;
		this.OrbsQuantity = orbsQuantity;
	}
}
