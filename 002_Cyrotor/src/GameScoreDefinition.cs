/*
 * Describes a score as read from XML: tags plus a list of statistic references, each carrying a
 * weight.
 */
using Cyrotor;
using Cyrotor.Unity.Xml;
using System.Xml.Serialization;

public class GameScoreDefinition : DatatableElement
{
    public class WeighedGameStatisticReference : XmlNamedReference
    {
        public WeighedGameStatisticReference()
        {
            // A reference whose XML has no Weight attribute keeps a weight of 1.
            this.Weight = 1;
        }

        [XmlAttribute]
        public float Weight { get; set; }
    }

    public GameScoreDefinition()
    {
        // Gives Tags an instance before any XML value arrives.
        this.Tags = new Tags();
    }

    [XmlIgnore]
    public Tags Tags { get; private set; }

    [XmlAttribute("Tags")]
    public string XmlSerializableTags
    {
        get
        {
            return this.Tags.ToString();
        }
        set
        {
            // The string is assigned directly to Tags, which compiles only through a conversion
            // from string to Tags.
            this.Tags = value;
        }
    }

    [XmlElement("WeighedGameStatisticReference")]
    public WeighedGameStatisticReference[] WeighedGameStatisticReferences { get; set; }
}
