namespace Cyrotor.Unity.Audio
{
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// The musics, layered events of the audio database each played under a name: of those
	/// playing, the one of the first priority (0 first) is heard, the others fade out.
	/// </summary>
	public interface IAudioLayeredMusicService : IService
	{
		/// <summary>
		/// Plays the music of the database of that name under the name given (the one playing
		/// under that name, if any, gets the priority); null if there is no such music.
		/// </summary>
		LayeredEvent PlayLayeredMusic(StaticString musicDefinitionName, StaticString name, int priority);

		LayeredEvent GetLayeredMusic(StaticString name);

		bool IsMusicPlaying(StaticString name);

		/// <summary>
		/// Plays an audio event in the music of that name, after what plays (position 0: before
		/// the other events inserted, -1: after them), once the delay (in seconds) has passed.
		/// </summary>
		void InsertEventInLayeredMusic(StaticString name, StaticString eventName, int position, float delay = 1f);

		void StopMusic(StaticString name);

		void StopAllMusics();
	}
}
