/*
 * Name and value pair for a strategic plan scoring entry. The StaticString Name is kept out of XML
 * and is written instead as a string "Name" attribute through XmlSerializableName; Value is stored
 * as an attribute.
 */
using System.Xml.Serialization;
using Cyrotor;

public class AIScoring
{
    public AIScoring()
    {
        Name = StaticString.Empty;
        Value = 0.0f;
    }

    public AIScoring(StaticString name, float score)
    {
        Name = name;
        Value = score;
    }

    [XmlIgnore]
    public StaticString Name
    {
        get;
        set;
    }

    [XmlAttribute]
    public float Value
    {
        get;
        set;
    }

    [XmlAttribute("Name")]
    public string XmlSerializableName
    {
        get
        {
            return this.Name;
        }

        set
        {
            this.Name = value;
        }
    }
}
