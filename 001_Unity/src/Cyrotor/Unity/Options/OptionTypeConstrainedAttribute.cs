namespace Cyrotor.Unity.Options
{
	using System;

	/// <summary>
	/// Marks an option whose availability is decided by the settings service's private method
	/// "Check" + property name, which returns an <see cref="OptionTypeConstrainedResult"/>.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public class OptionTypeConstrainedAttribute : Attribute
	{
		public OptionTypeConstrainedAttribute()
		{
		}
	}
}
