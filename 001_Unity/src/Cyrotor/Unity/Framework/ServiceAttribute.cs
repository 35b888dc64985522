namespace Cyrotor.Unity.Framework
{
	using System;

	/// <summary>
	/// Marks a property or field that holds a service looked up from <see cref="Services"/>.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	public class ServiceAttribute : Attribute
	{
	}
}
