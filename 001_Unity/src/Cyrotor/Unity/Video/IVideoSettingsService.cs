namespace Cyrotor.Unity.Video
{
	using System;
	using Cyrotor.Unity.Framework;
	using Cyrotor.Unity.Options;

	/// <summary>
	/// The display settings shown in the options' video tab and kept in the registry: the screen's
	/// resolution and mode (applied by <see cref="ChangeDisplaySettings"/>), the engine's global quality
	/// level, and whether cutscenes play.
	/// </summary>
	public interface IVideoSettingsService : IService
	{
		event EventHandler<VideoResolutionChangeEventArgs> ResolutionChange;

		event EventHandler<VideoQualityLevelChangeEventArgs> QualityChange;

		[OptionTypeVideoResolutionDropList("Resolution", Latent = true, Priority = 0)]
		string Resolution { get; set; }

		[OptionTypeToggle("FullScreen", Default = true, Latent = true, Priority = 1)]
		bool FullScreen { get; set; }

		[OptionTypeVideoQualityLevelDropList("QualityLevel", Priority = 10)]
		string QualityLevel { get; set; }

		int QualityLevelIndex { get; }

		[OptionTypeToggle("EnableCutscenes", Default = true, Priority = 30)]
		bool EnableCutscenes { get; set; }

		/// <summary>
		/// Applies the resolution and screen mode that are set to the screen.
		/// </summary>
		void ChangeDisplaySettings();
	}
}
