namespace Cyrotor.Unity.Game
{
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// A game in progress, and the services it holds for its duration.
	/// </summary>
	public interface IGame
	{
		IServiceContainer Services { get; }
	}
}
