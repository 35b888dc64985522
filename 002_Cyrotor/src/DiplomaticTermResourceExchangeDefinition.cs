/*
 * XML definition of a resource-exchange term, listing its tradable resources as named references
 * inside one TradableResourceList element.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.Xml;

public class DiplomaticTermResourceExchangeDefinition : DiplomaticTermDefinition
{
	public class TradableResourceList
	{
		[XmlElement("TradableResourceReference")]
		public XmlNamedReference[] TradableResourceReferences { get; set; }
	}

	[XmlElement("TradableResourceList")]
	public TradableResourceList TradableResources { get; set; }
}
