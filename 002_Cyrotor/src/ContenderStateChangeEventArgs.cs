/*
 * Event data naming a contender and its new ContenderState. Both are set once in the constructor.
 */
using System;

public class ContenderStateChangeEventArgs : EventArgs
{
	// Constructors
	public ContenderStateChangeEventArgs(Contender contender, ContenderState contenderState)
	{
		this.Contender = contender;
		this.ContenderState = contenderState;
	}

	// Properties
	public Contender Contender { get; private set; }
	public ContenderState ContenderState { get; private set; }
}
