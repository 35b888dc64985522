/*
 * Event data naming a tradable category and its affected tradables. The constructor stores both
 * references without checking or copying them.
 */
using System;
using System.Collections.Generic;

public class TradableCollectionChangeEventArgs : EventArgs
{
	public string TradableCategory { get; private set; }

	public IEnumerable<ITradable> Tradables { get; private set; }

	public TradableCollectionChangeEventArgs(string tradableCategory, IEnumerable<ITradable> tradables)
	{
		this.TradableCategory = tradableCategory;
		this.Tradables = tradables;
	}
}
