namespace Cyrotor.Query.Xml
{
	using System.Xml.Serialization;

	/// <summary>
	/// A query read from XML ("From" element): the items of its Source, refined by the query it
	/// holds, if any.
	/// </summary>
	public class XmlQuery : IQuery
	{
		[XmlIgnore]
		public string Source { get; set; }

		[XmlAttribute("Source")]
		public string XmlSerializableSource
		{
			get
			{
				return this.Source;
			}

			set
			{
				this.Source = value;
			}
		}

		[XmlElement("Last", typeof(XmlQueryLast))]
		[XmlElement("Count", typeof(XmlQueryCount))]
		[XmlElement("First", typeof(XmlQueryFirst))]
		[XmlElement("Any", typeof(XmlQueryAny))]
		[XmlElement("From", typeof(XmlQuery))]
		[XmlElement("Limit", typeof(XmlQueryLimit))]
		public XmlQuery XmlSerializableSubQuery { get; set; }

		[XmlIgnore]
		public IQuery SubQuery
		{
			get
			{
				return this.XmlSerializableSubQuery;
			}
		}
	}
}
