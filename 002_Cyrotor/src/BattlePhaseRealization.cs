/*
 * Holds the XML-loaded per-round duration for a phase's realization.
 */
using System.Xml.Serialization;

public class BattlePhaseRealization
{
    public BattlePhaseRealization()
    {
    }

    [XmlElement("RoundDuration")]
    public float RoundDuration { get; set; }
}
