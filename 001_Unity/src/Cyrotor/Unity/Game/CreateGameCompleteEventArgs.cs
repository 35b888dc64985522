namespace Cyrotor.Unity.Game
{
	using System;

	/// <summary>
	/// The end of a game's creation: the game created, or the exception that stopped it, or a
	/// cancellation.
	/// </summary>
	public class CreateGameCompleteEventArgs : EventArgs
	{
		public CreateGameCompleteEventArgs(IGame game, Exception exception, bool cancelled)
		{
			this.Game = game;
			this.Exception = exception;
			this.Cancelled = cancelled;
		}

		public bool Cancelled { get; private set; }

		public Exception Exception { get; private set; }

		public IGame Game { get; private set; }
	}
}
