/*
 * Event data carrying the publication task whose progress is reported; the task is set once by the
 * constructor.
 */
using System;

public class RuntimeModulePublicationProgressEventArgs : EventArgs
{
	public IRuntimeModulePublicationTask RuntimeModulePublicationTask
	{
		get;
		private set;
	}

	public RuntimeModulePublicationProgressEventArgs(IRuntimeModulePublicationTask runtimeModulePublicationTask)
	{
		RuntimeModulePublicationTask = runtimeModulePublicationTask;
	}
}
