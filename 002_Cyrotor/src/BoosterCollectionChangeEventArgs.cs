/*
 * Pairs a change action with the affected Booster as event data; both values are fixed at
 * construction.
 */
using System;

public class BoosterCollectionChangeEventArgs : EventArgs
{
	public BoosterCollectionChangeAction Action { get; private set; }

	public Booster Booster { get; private set; }

	public BoosterCollectionChangeEventArgs(BoosterCollectionChangeAction action, Booster booster)
	{
		this.Action = action;
		this.Booster = booster;
	}
}
