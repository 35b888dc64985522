namespace Cyrotor.Unity.Options
{
	/// <summary>
	/// A text option, shown as a text field that takes at most MaxLength of the valid characters.
	/// </summary>
	public class OptionTypeTextfieldAttribute : OptionTypeAttribute
	{
		public OptionTypeTextfieldAttribute(string title)
			: base(title)
		{
			this.MaxLength = 256;
			this.ValidChars = string.Empty;
		}

		public int MaxLength { get; set; }

		/// <summary>
		/// The characters the field accepts; empty accepts any.
		/// </summary>
		public string ValidChars { get; set; }
	}
}
