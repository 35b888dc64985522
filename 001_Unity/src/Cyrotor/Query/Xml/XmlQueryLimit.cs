namespace Cyrotor.Query.Xml
{
	using System.Xml.Serialization;

	/// <summary>
	/// Keeps at most Count items of its source.
	/// </summary>
	public class XmlQueryLimit : XmlQuery
	{
		[XmlAttribute("Count")]
		public int Count { get; set; }
	}
}
