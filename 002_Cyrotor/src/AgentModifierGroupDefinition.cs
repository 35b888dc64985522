/*
 * A named group of AgentModifier entries for a plan definition, filled by XmlSerializer from
 * repeated AgentModifier elements, with the Name attribute stored as a StaticString.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class AgentModifierGroupDefinition
{
    public AgentModifierGroupDefinition()
    {
    }

    [XmlElement(ElementName = "AgentModifier", Type = typeof(AgentModifier))]
    public AgentModifier[] AgentModifiers { get; set; }

    [XmlIgnore]
    public StaticString Name { get; set; }

    [XmlAttribute("Name")]
    public string XmlSerializationName
    {
        get { return this.Name; }
        set { this.Name = value; }
    }
}
