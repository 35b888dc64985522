using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;

/// <summary>
/// The GUI's way to play its sounds: through the audio event service, as 2D events.
/// </summary>
public class AgeAudioInterface
{
	public void PlaySound(string sound)
	{
		if (string.IsNullOrEmpty(sound))
		{
			return;
		}

		IAudioEventService audioEventService = Services.GetService<IAudioEventService>();
		if (audioEventService != null)
		{
			audioEventService.Play2DEvent(sound);
		}
	}
}
