/*
 * The stages of a session's life carried by SessionChangeEventArgs.
 */
namespace Cyrotor.Unity.Session
{
	public enum SessionChangeAction
	{
		Create,
		Opening,
		Opened,
		OpenFailed,
		Closing,
		Closed,
		Terminating,
		Destroy,
	}
}
