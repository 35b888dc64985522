namespace Cyrotor.Xml.Serialization
{
	using System;

	/// <summary>
	/// Tells where the serializer puts each item of a collection member (as an attribute, or as the
	/// text of a leaf element).
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public sealed class XmlSerializableCollectionLocationAttribute : Attribute
	{
		public XmlSerializableCollectionLocationAttribute(StaticString.XmlSerializationLocation location)
		{
			this.Location = location;
		}

		public StaticString.XmlSerializationLocation Location { get; private set; }
	}
}
