namespace Cyrotor.Unity.Options
{
	/// <summary>
	/// A boolean option, shown as a check box.
	/// </summary>
	public class OptionTypeToggleAttribute : OptionTypeAttribute
	{
		public OptionTypeToggleAttribute(string title)
			: base(title)
		{
			this.Group = string.Empty;
		}

		public bool Default { get; set; }

		/// <summary>
		/// Toggles of one non-empty group exclude each other.
		/// </summary>
		public string Group { get; set; }
	}
}
