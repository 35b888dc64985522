namespace Cyrotor.Unity.Audio
{
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// Plays the audio events of the game by name (their path in the audio project).
	/// </summary>
	public interface IAudioEventService : IService
	{
		/// <summary>
		/// Plays the event without a position in the world.
		/// </summary>
		void Play2DEvent(string eventName);
	}
}
