/*
 * Carries a road and its ushort index, both set only at construction.
 */
using System;

public class RoadEventArgs : EventArgs
{
	public RoadEventArgs(ushort index, Road road)
	{
		this.Index = index;
		this.Road = road;
	}

	public ushort Index { get; private set; }

	public Road Road { get; private set; }
}
