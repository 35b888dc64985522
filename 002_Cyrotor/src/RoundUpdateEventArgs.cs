/*
 * Event arguments that carry an encounter, its round report and an immediate-parsing flag, all set
 * once by the constructor and read-only afterwards.
 */
using System;

public class RoundUpdateEventArgs : EventArgs
{
	public Encounter Encounter { get; private set; }

	public bool ImmediateParsing { get; private set; }

	public RoundReport RoundReport { get; private set; }

	public RoundUpdateEventArgs(Encounter encounter, RoundReport roundReport, bool immediateParsing)
	{
		this.Encounter = encounter;
		this.ImmediateParsing = immediateParsing;
		this.RoundReport = roundReport;
	}
}
