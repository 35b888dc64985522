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
			private set;
		}

		public BoosterList()
		{
		}
	}

	[XmlElement("BoosterList")]
	public DiplomaticTermBoosterExchangeDefinition.BoosterList Boosters
	{
		get;
		private set;
	}

	public DiplomaticTermBoosterExchangeDefinition()
	{
	}
}
