using System;

/// <summary>
/// A failure of the game itself: a game that can't be created or loaded, a setting that can't be
/// resolved.
/// </summary>
public class GameException : Exception
{
	public GameException()
	{
	}

	public GameException(string message) : base(message)
	{
	}

	public GameException(string message, Exception innerException) : base(message, innerException)
	{
	}
}
