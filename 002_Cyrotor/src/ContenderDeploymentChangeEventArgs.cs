/*
 * Event data naming a contender and the Deployment that changed for it. Both are set once in the
 * constructor.
 */
using System;

public class ContenderDeploymentChangeEventArgs : EventArgs
{
	// Constructors
	public ContenderDeploymentChangeEventArgs(Contender contender, Deployment deployment)
	{
		this.Contender = contender;
		this.Deployment = deployment;
	}

	// Properties
	public Contender Contender { get; private set; }
	public Deployment Deployment { get; private set; }
}
