/*
 * A named group of AIParameter.AIModifier entries for a plan definition, read from repeated
 * AIModifier elements; the Name attribute passes through XmlSerializationName into a StaticString.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class ParameterModifierGroupDefinition
{
    public ParameterModifierGroupDefinition()
    {
    }

    [XmlIgnore]
    public StaticString Name { get; set; }

    [XmlElement(ElementName = "AIModifier", Type = typeof(AIParameter.AIModifier))]
    public AIParameter.AIModifier[] ParameterModifiers { get; set; }

    [XmlAttribute("Name")]
    public string XmlSerializationName
    {
        get { return this.Name; }
        set { this.Name = value; }
    }
}
