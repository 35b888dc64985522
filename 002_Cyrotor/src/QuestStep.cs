/*
 * Quest step loaded from XML: a name, a visibility flag, reward definitions read from repeated
 * Reward elements, and a progression range.
 */
using Cyrotor;
using System.Xml.Serialization;

public class QuestStep
{
    public QuestStep()
    {
    }

    [XmlAttribute]
    public bool AlwaysVisible { get; set; }

    [XmlIgnore]
    public StaticString Name { get; private set; }

    [XmlElement("Reward", typeof(QuestRewardDefinition))]
    public QuestRewardDefinition[] QuestRewardDefinitions { get; set; }

    /// <summary>
    /// Bridges the string XML attribute to the StaticString Name, whose setter is private.
    /// </summary>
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

    [XmlElement]
    public QuestStepProgressionRange ProgressionRange { get; set; }
}
