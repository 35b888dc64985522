/*
 * Term definition for booster exchanges. It adds a BoosterList element whose BoosterReference
 * children are read into an array of named references.
 */
using Cyrotor;
using Cyrotor.Unity.Xml;
using System.Xml.Serialization;

public class DiplomaticTermBoosterExchangeDefinition : DiplomaticTermDefinition
{
	public class BoosterList
	{
		[XmlElement("BoosterReference")]
		public XmlNamedReference[] BoosterReferences
		{
			get;
			set;
		}

		public BoosterList()
		{
		}
	}

	[XmlElement("BoosterList")]
	public DiplomaticTermBoosterExchangeDefinition.BoosterList Boosters
	{
		get;
		set;
	}

	public DiplomaticTermBoosterExchangeDefinition()
	{
	}
}
