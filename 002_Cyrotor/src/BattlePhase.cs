/*
 * Describes one phase of a battle sequence: its simulation settings (round count, filters,
 * modifiers) and its realization timing. The accessors return 0 when the matching XML element is
 * absent.
 */
using System.Xml.Serialization;

[XmlTypeAttribute("BattlePhase")]
[XmlRootAttribute("BattlePhase")]
public class BattlePhase
{
    public BattlePhase()
    {
    }

    [XmlAttribute("Name")]
    public string Name { get; set; }

    [XmlElement("Simulation")]
    public BattlePhaseSimulation Simulation { get; set; }

    [XmlElement("Realization")]
    public BattlePhaseRealization Realization { get; set; }

    /// <summary>
    /// Reads the same Realization value as RoundDuration.
    /// </summary>
    public float PhaseDuration
    {
        get
        {
            if (Realization == null)
            {
                return 0f;
            }

            return Realization.RoundDuration;
        }
    }

    /// <summary>
    /// A phase without a Simulation element reports 0 rounds.
    /// </summary>
    public int NumberOfRounds
    {
        get
        {
            if (Simulation == null)
            {
                return 0;
            }

            return Simulation.NumberOfRounds;
        }
    }

    public float RoundDuration
    {
        get
        {
            if (Realization == null)
            {
                return 0f;
            }

            return Realization.RoundDuration;
        }
    }
}
