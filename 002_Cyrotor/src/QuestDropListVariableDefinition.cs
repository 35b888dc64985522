/*
 * Quest variable definition whose value names a drop list, read from an XML attribute.
 */
using System.Xml.Serialization;

public class QuestDropListVariableDefinition : QuestVariableDefinition
{
    public QuestDropListVariableDefinition()
    {
    }

    [XmlAttribute]
    public string DropList { get; set; }
}
