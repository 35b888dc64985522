namespace Cyrotor.Unity.Game
{
	using System;

	public class GameChangeEventArgs : EventArgs
	{
		public GameChangeEventArgs(GameChangeAction action, IGame game)
		{
			this.Action = action;
			this.Game = game as Game;
		}

		public GameChangeAction Action { get; private set; }

		/// <summary>
		/// The game that changed (every game of the framework derives from <see cref="Cyrotor.Unity.Game.Game"/>).
		/// </summary>
		public Game Game { get; private set; }
	}
}
