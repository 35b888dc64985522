/*
 * Carries no data; the culling service raises its update event with one shared instance.
 */
using System;

public class WorldEntityCullingUpdateEventArgs : EventArgs
{
	public WorldEntityCullingUpdateEventArgs()
	{
	}
}
