/*
 * Holds one season intensity row read from XML: season type, intensity number and multiplier. The
 * constructor sets DefaultClass to a fixed class name that is kept out of serialization.
 */
using Cyrotor;
using System.Xml.Serialization;

public class SeasonIntensityDefinition : DatatableElement
{
    public static readonly string ReadOnlyDefaultClass = "ClassSeasonIntensity";

    public SeasonIntensityDefinition()
    {
        this.DefaultClass = (StaticString)ReadOnlyDefaultClass;
    }

    [XmlIgnore]
    public StaticString DefaultClass { get; protected set; }

    [XmlElement]
    public string SeasonType { get; set; }

    [XmlElement]
    public float IntensityMultiplier { get; set; }

    [XmlElement]
    public int SeasonIntensityNumber { get; set; }
}
