/*
 * Describes a quest reward as loaded by XmlSerializer from attributes. Droplist and Progressive
 * are excluded from XML and reached through string and bool wrapper properties. Setting
 * Progressive from XML also turns Dynamic on.
 */
using Cyrotor;
using System.Xml.Serialization;

public class QuestRewardDefinition
{
    public QuestRewardDefinition()
    {
        // Attributes absent from the XML keep these values: zero picks and a minimum rank of -1.
        Picks = 0;
        MinimumRank = -1;
    }

    [XmlIgnore]
    public StaticString Droplist { get; set; }

    [XmlAttribute]
    public string DropVar { get; set; }

    [XmlAttribute]
    public bool Dynamic { get; set; }

    [XmlAttribute]
    public bool Hidden { get; set; }

    [XmlAttribute]
    public bool JustForShow { get; set; }

    [XmlAttribute]
    public string LocalizationKey { get; set; }

    [XmlAttribute]
    public int MinimumRank { get; set; }

    [XmlAttribute]
    public int Picks { get; set; }

    [XmlIgnore]
    public bool Progressive { get; set; }

    [XmlAttribute("Progressive")]
    public bool XmlSerializableProgressive
    {
        get
        {
            return Progressive;
        }
        set
        {
            Progressive = value;
            if (value)
            {
                // Only this XML path forces Dynamic; assigning Progressive directly leaves Dynamic
                // as it was.
                Dynamic = true;
            }
        }
    }

    [XmlAttribute("Droplist")]
    public string XmlSerializableDroplist
    {
        get
        {
            return Droplist;
        }
        set
        {
            Droplist = value;
        }
    }
}
