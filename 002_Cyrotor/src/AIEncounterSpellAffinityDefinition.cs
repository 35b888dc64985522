/*
 * Adds an XML-read range and target to the inherited unit affinity.
 */
using System.Xml.Serialization;
using Cyrotor;

public class AIEncounterSpellAffinityDefinition : AIUnitAffinityDefinition
{
    [XmlIgnore]
    public int Range { get; set; }

    [XmlIgnore]
    public StaticString Target { get; set; }

    [XmlAttribute("Range")]
    public int XmlSerializableRange { get { return this.Range; } set { this.Range = value; } }

    /// <summary>
    /// The serializer sees only this string; each get and set converts to and from StaticString.
    /// </summary>
    [XmlAttribute("Target")]
    public string XmlSerializableTarget { get { return ((string)Target); } set { Target = (StaticString)value; } }
}
