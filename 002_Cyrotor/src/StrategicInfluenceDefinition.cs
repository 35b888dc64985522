/*
 * XML form of one influence: the source agent's name, kept as StaticString and written as the
 * AgentName attribute, plus its Percent and ReferenceValue weights.
 */
using System.Xml.Serialization;
using Cyrotor;

public class StrategicInfluenceDefinition
{
	[XmlIgnore]
	public StaticString AgentName { get; set; }

	[XmlAttribute]
	public float Percent { get; set; }

	[XmlAttribute]
	public float ReferenceValue { get; set; }

	[XmlAttribute("AgentName")]
	public string XmlSerializableName
	{
		get
		{
			return AgentName;
		}
		set
		{
			AgentName = value;
		}
	}
}
