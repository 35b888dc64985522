/*
 * Event data carrying only the contender that was updated.
 */
using System;

public class ContenderUpdateEventArgs : EventArgs
{
	// Constructors
	public ContenderUpdateEventArgs(Contender contender)
	{
		this.Contender = contender;
	}

	// Properties
	public Contender Contender { get; private set; }
}
