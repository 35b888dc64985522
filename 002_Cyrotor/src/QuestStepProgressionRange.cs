/*
 * Start and end of a quest step's progression, each given as a fixed number or as a variable name.
 */
using System.Xml.Serialization;

public class QuestStepProgressionRange
{
    public QuestStepProgressionRange()
    {
    }

    [XmlAttribute]
    public int EndValue { get; set; }

    [XmlAttribute]
    public string EndValueVarName { get; set; }

    [XmlAttribute]
    public int StartValue { get; set; }

    [XmlAttribute]
    public string StartValueVarName { get; set; }
}
