/// <summary>
/// Holds a localization key and optional subject for one message; the static Add helpers append one
/// to a caller's list and do nothing when no list is given, CompareTo orders by key then subject,
/// and ToString renders the localized text.
/// </summary>
public struct GuiError : System.IComparable, System.IComparable<GuiError>
{
	// Fields
	public string Key;
	public string Subject;

	// Methods
	public GuiError(string key)
	{
		this.Key = key;
		this.Subject = string.Empty;
	}
	
	public GuiError(string key, string subject)
	{
		this.Key = key;
		this.Subject = subject;
	}
	
	public static void Add(System.Collections.Generic.List<GuiError> guiErrors, string key)
	{
		if (guiErrors != null)
		{
			guiErrors.Add(new GuiError(key));
		}
	}
	
	public static void Add(System.Collections.Generic.List<GuiError> guiErrors, string key, string subject)
	{
		if (guiErrors != null)
		{
			guiErrors.Add(new GuiError(key, subject));
		}
	}
	
	public int CompareTo(GuiError other)
	{
		if (this.Key != other.Key)
		{
			return this.Key.CompareTo(other.Key);
		}
		return this.Subject.CompareTo(other.Subject);
	}
	
	public int CompareTo(object obj)
	{
		return this.CompareTo((GuiError)obj);
	}
	
	public override string ToString()
	{
		// A result equal to the key counts as no translation, so the raw key is returned.
		// Otherwise the subject fills a {0} placeholder or is appended in parentheses.
		string text = AgeLocalizer.Instance.LocalizeString(this.Key);
		if (text != this.Key)
		{
			if (text.Contains("{0}"))
			{
				return string.Format(text, this.Subject);
			}
			return text + " (" + this.Subject + ")";
		}
		return this.Key;
	}
}
