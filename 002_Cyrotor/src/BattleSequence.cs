/*
 * Defines a named, ordered list of battle phases loaded from XML. The string Name attribute is
 * converted to and from the StaticString used at runtime.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

[XmlRootAttribute("BattleSequence")]
[XmlTypeAttribute("BattleSequence")]
public class BattleSequence : IDatatableElement
{
    public BattleSequence()
    {
    }

    /// <summary>
    /// Each BattlePhase element is added in document order; no wrapper element is used.
    /// </summary>
    [XmlElement(Type = typeof(BattlePhase), ElementName = "BattlePhase")]
    public BattlePhase[] BattlePhases { get; set; }

    [XmlIgnore]
    public StaticString Name { get; set; }

    [XmlAttribute("Name")]
    public string XmlSerializableName
    {
        get
        {
            // An unnamed sequence serializes with an empty Name attribute.
            if (this.Name != null)
            {
                return this.Name.ToString();
            }
            return string.Empty;
        }
        set
        {
            this.Name = new StaticString(value);
        }
    }
}
