namespace Cyrotor.Unity.Audio
{
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// The mix heard: the master volume setting, and categories faded to a volume over a time
	/// (the settings are left as they are).
	/// </summary>
	public interface IAudioService : IService
	{
		float MasterVolume { get; }

		/// <summary>
		/// Moves the volume (0 to 1) of a category ("master", "music", ...) from where it is to the
		/// volume in fadeDuration seconds (at once if zero or less).
		/// </summary>
		void SetCategoryVolume(string categoryName, float volume, float fadeDuration);
	}
}
