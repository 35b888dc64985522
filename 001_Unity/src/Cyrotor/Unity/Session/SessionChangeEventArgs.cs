/*
 * Event data that pairs a SessionChangeAction with the session it concerns and an optional
 * message. The two-argument constructor chains to the full one with a null message.
 */
namespace Cyrotor.Unity.Session
{
	using System;

	public class SessionChangeEventArgs : EventArgs
	{
		public SessionChangeEventArgs(SessionChangeAction action, Session session) : this(action, session, null)
		{
		}

		public SessionChangeEventArgs(SessionChangeAction action, Session session, string message)
		{
			this.Action = action;
			this.Session = session;
			this.Message = message;
		}

		public SessionChangeAction Action { get; private set; }

		/// <summary>
		/// Why an action failed, or null.
		/// </summary>
		public string Message { get; private set; }

		public Session Session { get; private set; }
	}
}
