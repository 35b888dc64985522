/*
 * Carries a game creation's progress fraction and a message for CreateGameProgressChange handlers.
 */
namespace Cyrotor.Unity.Game
{
	using System;

	public class CreateGameProgressChangeEventArgs : EventArgs
	{
		public CreateGameProgressChangeEventArgs(float progress, string message)
		{
			this.Progress = progress;
			this.Message = message;
		}

		/// <summary>
		/// From 0 to 1.
		/// </summary>
		public float Progress { get; private set; }

		public string Message { get; private set; }
	}
}
