namespace Cyrotor.Unity.Localization
{
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// Gives the text of a localization key ("%Key") in the current language.
	/// </summary>
	public interface ILocalizationService : IService
	{
		/// <summary>
		/// Gets the text of the key, or <paramref name="defaultValue"/> when the key is unknown.
		/// </summary>
		string Localize(string key, string defaultValue = null);
	}
}
