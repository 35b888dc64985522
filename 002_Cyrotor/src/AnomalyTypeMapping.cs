using System.Xml.Serialization;
using Cyrotor;

/// <summary>
/// The simulation layers that a tile of an anomaly type (named like it) brings to what stands on
/// it, as the terrain and biome mappings do for theirs.
/// </summary>
public class AnomalyTypeMapping : DatatableElement
{
	public static readonly StaticString ReadOnlyCategory = "Anomaly";

	public AnomalyTypeMapping()
	{
		this.Priority = 100;
		this.Layers = new SimulationLayer[0];
	}

	[XmlElement("Layer")]
	public SimulationLayer[] Layers { get; set; }

	[XmlElement("Priority")]
	public int Priority { get; set; }
}
