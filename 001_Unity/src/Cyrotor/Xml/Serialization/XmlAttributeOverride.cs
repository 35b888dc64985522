namespace Cyrotor.Xml.Serialization
{
	using System;
	using System.Xml.Serialization;

	/// <summary>
	/// Extends the element types that one member (Name) of a type (DataType) may hold when it is
	/// deserialized, with ExtraTypes.
	/// </summary>
	public class XmlAttributeOverride
	{
		public XmlAttributeOverride()
		{
		}

		public XmlAttributeOverride(Type dataType, string name, params XmlExtraType[] extraTypes)
		{
			this.DataType = dataType;
			this.Name = name;
			this.ExtraTypes = extraTypes;
		}

		[XmlIgnore]
		public Type DataType { get; set; }

		[XmlAttribute("Name")]
		public string Name { get; set; }

		[XmlElement("ExtraType")]
		public XmlExtraType[] ExtraTypes { get; set; }

		/// <summary>
		/// The data type by name, as the files that list overrides give it.
		/// </summary>
		[XmlAttribute("DataType")]
		public string XmlSerializableDataType
		{
			get
			{
				return (this.DataType == null) ? null : this.DataType.AssemblyQualifiedName;
			}

			set
			{
				this.DataType = XmlReader.FindType(value);
			}
		}
	}
}
