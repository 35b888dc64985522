namespace Cyrotor.Unity.Audio
{
	using Cyrotor.Unity.Framework;
	using Cyrotor.Unity.Options;

	/// <summary>
	/// The sound settings shown in the options' audio tab and kept in the registry: the volume
	/// (0 to 1) of everything and of each kind of sound.
	/// </summary>
	public interface IAudioSettingsService : IService
	{
		/// <summary>
		/// False when the audio engine could not be started (the settings are then kept, not
		/// heard).
		/// </summary>
		bool IsAudioSettingsServiceAvailable { get; }

		[OptionTypeSlider("MasterVolume", Priority = 0)]
		float MasterVolume { get; set; }

		[OptionTypeSlider("MusicVolume", Priority = 10)]
		float MusicVolume { get; set; }

		[OptionTypeSlider("AmbianceVolume", Priority = 20)]
		float AmbianceVolume { get; set; }

		[OptionTypeSlider("SfxVolume", Priority = 30)]
		float SfxVolume { get; set; }
	}
}
