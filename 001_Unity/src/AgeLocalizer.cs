using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;

/// <summary>
/// The GUI's access to the localization service: keys start with '%'; anything else is shown as
/// it is, and so is a key the service does not know (or every key while no service is there).
/// </summary>
public class AgeLocalizer
{
	/// <summary>
	/// The suffix of the key of a text's plural form.
	/// </summary>
	public const string PluralSuffix = "Plural";

	private static readonly AgeLocalizer instance = new AgeLocalizer();

	public static AgeLocalizer Instance
	{
		get
		{
			return AgeLocalizer.instance;
		}
	}

	public string LocalizeString(string text)
	{
		if (string.IsNullOrEmpty(text) || text[0] != '%')
		{
			return text;
		}

		ILocalizationService localizationService = Services.GetService<ILocalizationService>();
		if (localizationService == null)
		{
			return text;
		}

		string localized = localizationService.Localize(text, text);
		return string.IsNullOrEmpty(localized) ? text : localized;
	}

	/// <summary>
	/// The text of the key for a count: its plural form (key + "Plural") when the count is more
	/// than one and the plural is known, else its plain form.
	/// </summary>
	public string LocalizeStringPluralizable(string text, int count)
	{
		if (count > 1 && !string.IsNullOrEmpty(text) && text[0] == '%')
		{
			string pluralKey = text + AgeLocalizer.PluralSuffix;
			string plural = this.LocalizeString(pluralKey);
			if (plural != pluralKey)
			{
				return plural;
			}
		}

		return this.LocalizeString(text);
	}
}
