/*
 * Data table entry, read from XML, that names a reinforcement layout as a list of template
 * positions. Assigning the positions sorts them by ascending Priority, so readers get the lowest
 * priority first. Name is stored as a StaticString and reaches the serializer through a string
 * attribute.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Xml.Serialization;

public class ReinforcementTemplate : IDatatableElement
{
	private BattleTemplatePosition[] battleTemplatePositions;

	// Properties
	[XmlElement("TemplatePosition", typeof(BattleTemplatePosition))]
	public BattleTemplatePosition[] BattleTemplatePositions
	{
		get
		{
			return this.battleTemplatePositions;
		}
		set
		{
			this.battleTemplatePositions = value;
			if (this.battleTemplatePositions == null)
			{
				return;
			}
			// Sorts the assigned array itself in place. Array.Sort is not stable, so equal
			// priorities may end up in any order.
			Array.Sort(this.battleTemplatePositions, (BattleTemplatePosition left, BattleTemplatePosition right) => left.Priority.CompareTo(right.Priority));
		}
	}

	[XmlIgnore]
	public StaticString Name { get; set; }

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return (string)this.Name;
		}
		set
		{
			this.Name = (StaticString)value;
		}
	}

}
