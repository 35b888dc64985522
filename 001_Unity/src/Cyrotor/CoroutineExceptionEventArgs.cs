namespace Cyrotor
{
	using System;

	/// <summary>
	/// The exception that stopped a coroutine, as its exception handler gets it.
	/// </summary>
	public class CoroutineExceptionEventArgs : EventArgs
	{
		public CoroutineExceptionEventArgs(Exception exception)
		{
			this.Exception = exception;
		}

		public Exception Exception { get; private set; }
	}
}
