namespace Cyrotor.Unity.Game
{
	using System;
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// Creates the game and holds it while it is played.
	/// </summary>
	public interface IGameService : IService
	{
		event EventHandler<CreateGameCompleteEventArgs> CreateGameComplete;

		event EventHandler<CreateGameProgressChangeEventArgs> CreateGameProgressChange;

		event EventHandler<GameChangeEventArgs> GameChange;

		IGame Game { get; }

		void CreateGame();

		void ReleaseGame();
	}
}
