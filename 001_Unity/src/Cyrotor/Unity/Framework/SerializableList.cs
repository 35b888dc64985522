namespace Cyrotor.Unity.Framework
{
	using System.Collections.Generic;
	using System.Xml.Serialization;

	/// <summary>
	/// The root of a datatable file read with overrides or extra types: its elements are mapped, one XML
	/// element name per accepted type, onto <see cref="Elements"/>.
	/// </summary>
	public class SerializableList<T>
	{
		public SerializableList()
		{
			this.Elements = new List<T>();
		}

		[XmlElement]
		public List<T> Elements { get; set; }
	}
}
