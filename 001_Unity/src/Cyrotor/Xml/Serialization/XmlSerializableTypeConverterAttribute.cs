namespace Cyrotor.Xml.Serialization
{
	using System;

	/// <summary>
	/// Names the converter that turns a member's value into the text it is serialized as, and back.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public sealed class XmlSerializableTypeConverterAttribute : Attribute
	{
		public XmlSerializableTypeConverterAttribute(Type converterType)
		{
			this.ConverterType = converterType;
		}

		public Type ConverterType { get; private set; }
	}
}
