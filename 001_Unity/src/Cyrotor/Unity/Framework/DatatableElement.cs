namespace Cyrotor.Unity.Framework
{
	using System.Xml.Serialization;

	/// <summary>
	/// Base of the database elements whose name is read from the "Name" attribute of their XML element.
	/// </summary>
	public class DatatableElement : IDatatableElement
	{
		public DatatableElement()
		{
		}

		[XmlIgnore]
		public StaticString Name { get; protected set; }

		/// <summary>
		/// StaticString is not serialized directly; the name goes through this attribute.
		/// </summary>
		[XmlAttribute("Name")]
		public string XmlSerializableName
		{
			get
			{
				return object.ReferenceEquals(this.Name, null) ? null : this.Name.ToString();
			}

			set
			{
				this.Name = value;
			}
		}
	}
}
