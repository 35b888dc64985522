/*
 * A named group of AIScoring entries for a plan definition, read from repeated AIScoring elements,
 * with the Name attribute kept as a StaticString.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class ScoringGroupDefinition
{
    public ScoringGroupDefinition()
    {
    }

    [XmlElement(ElementName = "AIScoring", Type = typeof(AIScoring))]
    public AIScoring[] AIScorings { get; set; }

    [XmlIgnore]
    public StaticString Name { get; set; }

    [XmlAttribute("Name")]
    public string XmlSerializationName
    {
        get { return this.Name; }
        set { this.Name = value; }
    }
}
