using Cyrotor.Unity.Audio;

/// <summary>
/// Game service extending the audio library's layered-music service with ambiance and new-game
/// music controls.
/// </summary>
public interface IAudioLayeredMusicService : Cyrotor.Unity.Framework.IService, Cyrotor.Unity.Audio.IAudioLayeredMusicService
{
	void PlayAmbianceMusic();

	void StartNewGameMusic();

	void StopAmbianceMusic();
}
