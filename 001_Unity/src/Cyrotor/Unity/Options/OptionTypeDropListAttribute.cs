namespace Cyrotor.Unity.Options
{
	/// <summary>
	/// An option whose value is one of a list of items, shown as a drop list.
	/// </summary>
	public class OptionTypeDropListAttribute : OptionTypeAttribute
	{
		private string[] items;

		public OptionTypeDropListAttribute(string title, params string[] items)
			: base(title)
		{
			this.items = items ?? new string[0];
		}

		public virtual string[] Items
		{
			get
			{
				return this.items;
			}

			set
			{
				this.items = value ?? new string[0];
			}
		}
	}
}
