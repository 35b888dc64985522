/*
 * Abstract base for a statistic read from XML with tags. Subclasses compute its value for a game
 * and a simulation object through TryGetValue.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System.Xml.Serialization;

public abstract class GameStatisticDefinition : DatatableElement
{
    public GameStatisticDefinition()
    {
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
            this.Tags = value;
        }
    }

    public abstract bool TryGetValue(IGame game, SimulationObject context, out float value);
}
