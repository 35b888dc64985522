namespace Cyrotor.Xml.Serialization
{
	using System;
	using System.Xml.Serialization;

	/// <summary>
	/// A type that a serialized list or member may hold beside its declared one, with the element
	/// name it is written under (empty: its XmlType or its name).
	/// </summary>
	public class XmlExtraType
	{
		public XmlExtraType()
		{
		}

		public XmlExtraType(Type dataType, string name = null)
		{
			this.DataType = dataType;
			this.Name = name;
		}

		[XmlIgnore]
		public Type DataType { get; set; }

		[XmlAttribute("Name")]
		public string Name { get; set; }

		/// <summary>
		/// The data type by name, as the files that list extra types give it.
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
