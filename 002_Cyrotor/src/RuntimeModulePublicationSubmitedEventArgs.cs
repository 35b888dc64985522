/*
 * Event data carrying the submitted publication task, fixed at construction; the failure event
 * data derives from it.
 */
using System;

public class RuntimeModulePublicationSubmitedEventArgs : EventArgs
{
	public IRuntimeModulePublicationTask RuntimeModulePublicationTask
	{
		get;
		private set;
	}

	public RuntimeModulePublicationSubmitedEventArgs(IRuntimeModulePublicationTask runtimeModulePublicationTask)
	{
		RuntimeModulePublicationTask = runtimeModulePublicationTask;
	}
}
