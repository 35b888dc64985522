/*
 * XML description of a network: one Agent element per agent definition, created by Initialize in
 * that order, and a Name attribute converted to StaticString through the string wrapper.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class StrategicNetworkDefinition : IDatatableElement
{
	[XmlElement(ElementName = "Agent", Type = typeof(StrategicAgentDefinition))]
	public List<StrategicAgentDefinition> AgentDefinitions { get; set; }

	[XmlIgnore]
	public StaticString Name { get; set; }

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return this.Name;
		}
		set
		{
			this.Name = (StaticString)value;
		}
	}
}
