/*
 * Describes a datatable entry for a colossus mission, with a name and unit body preference
 * modifiers read from XML.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class ColossusMissionDefinition : IDatatableElement
{
	public StaticString Name { get; set; }

	[XmlElement(ElementName = "UnitBodyPreference", Type = typeof(AIParameter.AIModifier))]
	public AIParameter.AIModifier[] UnitBodyPreference { get; set; }

	/// <summary>
	/// Maps the XML Name attribute onto the StaticString Name property in both directions.
	/// </summary>
	[XmlAttribute(AttributeName = "Name")]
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
}
