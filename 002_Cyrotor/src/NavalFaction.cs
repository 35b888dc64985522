/*
 * Faction subtype whose XML may list mercenary unit design references.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.Xml;

public class NavalFaction : Faction
{
	[XmlElement(Type = typeof (XmlNamedReference), ElementName = "MercenaryUnitDesignReference")]
	public XmlNamedReference[] MercenaryUnitDesignReferences { get; set; }
}
