namespace Cyrotor.Unity.Audio
{
	using Cyrotor.Unity.Framework;
	using UnityEngine;

	/// <summary>
	/// Plays the audio events of the game by name (their path in the audio project).
	/// </summary>
	public interface IAudioEventService : IService
	{
		/// <summary>
		/// Plays the event without a position in the world.
		/// </summary>
		void Play2DEvent(string eventName);

		/// <summary>
		/// A new instance of the event, placed in the world (null if there is none).
		/// </summary>
		FMOD.Event Get3DEvent(string eventName, FMOD.EVENT_MODE eventMode, FMOD.VECTOR position, FMOD.VECTOR velocity, FMOD.VECTOR orientation);

		FMOD.Event Get3DEvent(string eventName, FMOD.EVENT_MODE eventMode, Vector3 position, Vector3 velocity, Vector3 orientation);

		void PlayEvent(FMOD.Event fmodEvent);

		/// <summary>
		/// Whether the event has been started and is still playing (false for null or a released event).
		/// </summary>
		bool IsEventPlaying(FMOD.Event fmodEvent);

		/// <summary>
		/// Stops the event (at once, or letting it fade out), and releases it if asked.
		/// </summary>
		void StopEvent(FMOD.Event fmodEvent, bool immediate, bool release);
	}
}
