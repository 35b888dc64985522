namespace Cyrotor.Unity.Localization
{
	using System.Collections;
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// Gives the texts of the localization database (loaded by the runtime modules' localization plugins
	/// for the active language, which the registry names under "Settings/Localization/Language").
	/// </summary>
	public class LocalizationManager : Manager, IService, ILocalizationService
	{
		public static readonly StaticString LanguageRegistryPath = new StaticString("Settings/Localization/Language");

		public const string DefaultLanguage = "english";

		/// <summary>
		/// The language named in the registry, or english.
		/// </summary>
		public static string GetActiveLanguage()
		{
			string language = Cyrotor.Unity.Framework.Application.Registry.GetValue<string>(LocalizationManager.LanguageRegistryPath, LocalizationManager.DefaultLanguage);
			return string.IsNullOrEmpty(language) ? LocalizationManager.DefaultLanguage : language;
		}

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			Services.AddService<ILocalizationService>(this);
		}

		/// <summary>
		/// Looks the key up as written, then without its leading '%'.
		/// </summary>
		public string Localize(string key, string defaultValue = null)
		{
			if (string.IsNullOrEmpty(key))
			{
				return defaultValue;
			}

			IDatabase<LocalizationDatatableElement> database = Databases.GetDatabase<LocalizationDatatableElement>(false);
			if (database != null)
			{
				LocalizationDatatableElement element;
				if (database.TryGetValue(key, out element) || (key[0] == '%' && key.Length > 1 && database.TryGetValue(key.Substring(1), out element)))
				{
					if (element.Value != null)
					{
						return element.Value.ToString();
					}
				}
			}

			return defaultValue;
		}
	}
}
