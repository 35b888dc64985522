namespace Cyrotor.Unity.Framework
{
	using System;

	/// <summary>
	/// Marks a property or field that holds an ancillary (a service of the container that ignited its owner).
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	public class AncillaryAttribute : Attribute
	{
	}
}
