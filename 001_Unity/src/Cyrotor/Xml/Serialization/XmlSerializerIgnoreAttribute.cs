namespace Cyrotor.Xml.Serialization
{
	using System;

	/// <summary>
	/// Marks a field or property that the studio's serializers leave out.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public sealed class XmlSerializerIgnoreAttribute : Attribute
	{
	}
}
