/*
 * XML description of one agent: the type to instantiate, its repeated Influence elements, and a
 * Name attribute converted to StaticString through the string wrapper.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;

public class StrategicAgentDefinition
{
	[XmlAttribute]
	public string AssemblyQualifiedName { get; set; }

	[XmlElement(ElementName = "Influence", Type = typeof(StrategicInfluenceDefinition))]
	public List<StrategicInfluenceDefinition> Influences { get; set; }

	[XmlIgnore]
	public StaticString Name { get; set; }

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return Name;
		}
		set
		{
			Name = value;
		}
	}
}
