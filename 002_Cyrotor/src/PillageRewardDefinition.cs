/*
 * Loaded from XML: a named pillage reward that applies to points of interest matching its tags and
 * lists the rewards to grant.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml.Serialization;

public class PillageRewardDefinition : IDatatableElement
{
	[XmlIgnore]
	public StaticString Name { get; set; }

	[XmlIgnore]
	public Tags PointOfInterestTags { get; set; }

	/// <summary>
	/// The XML element name chooses the reward subclass: Droplist, GarrisonHeal or Resource.
	/// </summary>
	[XmlElement(Type = typeof(PillageReward_Droplist), ElementName = "Droplist")]
	[XmlElement(Type = typeof(PillageReward_GarrisonHeal), ElementName = "GarrisonHeal")]
	[XmlElement(Type = typeof(PillageReward_Resource), ElementName = "Resource")]
	public PillageReward[] Rewards { get; set; }

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return this.Name;
		}
		set
		{
			this.Name = value;
		}
	}

	/// <summary>
	/// Tags are stored as a comma-separated list. Setting the value replaces the tag set with a
	/// newly parsed one.
	/// </summary>
	[XmlAttribute("PointOfInterestTags")]
	public string XmlSerializablePointOfInterestTags
	{
		get
		{
			return this.PointOfInterestTags.ToString(",");
		}
		set
		{
			this.PointOfInterestTags = new Tags();
			this.PointOfInterestTags.Parse(value, ',');
		}
	}
}
