/*
 * Describes a unit's after-battle setup read by XmlSerializer: a list of AIModifier elements and a
 * Name attribute.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class AfterBattleDefinition : IDatatableElement
{
    [XmlElement(ElementName = "AIModifier", Type = typeof(AIParameter.AIModifier))]
    public AIParameter.AIModifier[] AIModifiers { get; set; }

    [XmlIgnore]
    public StaticString Name { get; set; }

    /// <summary>
    /// Name is ignored by the serializer, so this string property carries it, converting to and
    /// from StaticString.
    /// </summary>
    [XmlAttribute("Name")]
    public string XmlSerializableName
    {
        get { return Name; }
        set { Name = value; }
    }
}
