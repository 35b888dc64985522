/*
 * Describes one unit rank loaded from XML: its name, the next rank, the level property, the
 * level-up descriptor, its maximum level, and the abilities and level bonuses it grants. Each
 * StaticString property is excluded from XML. A string property carrying the XML attribute mirrors
 * it, converting both ways on get and set.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class UnitRank : IDatatableElement
{
	public UnitRank()
	{
		// The value -1 remains when the XML gives no MaximumLevel attribute.
		this.MaximumLevel = -1;
	}

	[XmlIgnore]
	public StaticString LevelPropertyName { get; set; }

	[XmlAttribute]
	public int MaximumLevel { get; set; }

	[XmlIgnore]
	public StaticString Name { get; set; }

	[XmlIgnore]
	public StaticString NextRank { get; set; }

	[XmlElement(ElementName = "UnitAbilityReference", Type = typeof(UnitAbilityReference))]
	public UnitAbilityReference[] UnitAbilities { get; set; }

	[XmlElement(ElementName = "UnitLevelBonus", Type = typeof(UnitLevelBonus))]
	public UnitLevelBonus[] UnitLevelBonuses { get; set; }

	[XmlIgnore]
	public StaticString LevelUpDescriptor { get; set; }

	[XmlAttribute("LevelPropertyName")]
	public string XmlSerializableLevelPropertyName
	{
		get
		{
			return this.LevelPropertyName;
		}

		set
		{
			this.LevelPropertyName = value;
		}
	}

	[XmlAttribute("LevelUpDescriptor")]
	public string XmlSerializableLevelUpDescriptor
	{
		get
		{
			return this.LevelUpDescriptor;
		}

		set
		{
			this.LevelUpDescriptor = value;
		}
	}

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

	[XmlAttribute("NextRank")]
	public string XmlSerializableNextRank
	{
		get
		{
			return this.NextRank;
		}

		set
		{
			this.NextRank = value;
		}
	}
}
