/*
 * Holds one weather preset's AI settings as loaded from XML: the Name attribute, routed through
 * XmlSerializableName into the StaticString Name, plus AIModifier elements that weight each
 * weather type.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class AIWeatherPresetDefinition : IDatatableElement
{

	[System.Xml.Serialization.XmlIgnore]
	public StaticString Name { get; private set; }

	[System.Xml.Serialization.XmlElement(Type = typeof(AIParameter.AIModifier), ElementName = "AIModifier")]
	public AIParameter.AIModifier[] WeatherModifiers { get; set; }

	[System.Xml.Serialization.XmlAttribute("Name")]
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
