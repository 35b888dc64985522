namespace Cyrotor.Unity.Options
{
	using System;

	/// <summary>
	/// Marks a property of a settings service as an option shown in the options panel. The title names
	/// the option's localization keys ("%Option" + Title + "Title"); options are listed by priority. A
	/// latent option takes effect only when committed.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public abstract class OptionTypeAttribute : Attribute
	{
		protected OptionTypeAttribute(string title)
		{
			this.Title = title;
		}

		public string Title { get; private set; }

		public int Priority { get; set; }

		public bool Latent { get; set; }
	}
}
