namespace Cyrotor.Unity.Session
{
	using System;
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// Holds the current session: the lobby where players gather before and during a game.
	/// </summary>
	public interface ISessionService : IService
	{
		event EventHandler<SessionChangeEventArgs> SessionChange;

		Session Session { get; }

		/// <summary>
		/// Creates a new session of the manager's session class, releasing the current one first.
		/// </summary>
		Session CreateSession();

		void ReleaseSession();
	}
}
