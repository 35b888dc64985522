/*
 * Event data for a failed submission, adding a Steamworks EResult code to the task carried by its
 * base class.
 */
using Cyrotor.Interop.Steamworks;

public class RuntimeModulePublicationSubmitionFailedEventArgs : RuntimeModulePublicationSubmitedEventArgs
{
	public EResult Result
	{
		get;
		private set;
	}

	public RuntimeModulePublicationSubmitionFailedEventArgs(EResult result, IRuntimeModulePublicationTask runtimeModulePublicationTask)
		: base(runtimeModulePublicationTask)
	{
		Result = result;
	}
}
