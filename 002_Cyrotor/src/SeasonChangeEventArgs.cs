/*
 * Event data for a season change, carrying the season before and after it.
 */
using System;

public class SeasonChangeEventArgs : EventArgs
{
	public SeasonChangeEventArgs(Season oldSeason, Season newSeason)
	{
		this.OldSeason = oldSeason;
		this.NewSeason = newSeason;
	}

	public Season NewSeason { get; private set; }

	public Season OldSeason { get; private set; }
}
