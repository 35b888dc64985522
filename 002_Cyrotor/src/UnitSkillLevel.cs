/*
 * Holds one level of a unit skill, read from XML: descriptor references, parent descriptor
 * references, ability references and a skill point cost. SimulationDescriptors looks up the
 * references in the descriptor database on first read and caches the result.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class UnitSkillLevel
{
	private SimulationDescriptor[] simulationDescriptors;

	[XmlIgnore]
	public SimulationDescriptor[] SimulationDescriptors
	{
		get
		{
			// Nothing is cached when the database is missing: that read returns null, and a later
			// read tries again.
			if (simulationDescriptors == null)
			{
				IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
				if (database == null)
				{
					Diagnostics.LogError("Can't retrieve SimulationDescriptor database.");
					return null;
				}
				if (SimulationDescriptorReferences != null)
				{
					simulationDescriptors = new SimulationDescriptor[SimulationDescriptorReferences.Length];
					for (int i = 0; i < SimulationDescriptorReferences.Length; i++)
					{
						// A name that is not found leaves a null entry at the same index, so the
						// array keeps the references' order and length but can contain nulls.
						if (database.TryGetValue(SimulationDescriptorReferences[i], out var value))
						{
							simulationDescriptors[i] = value;
							continue;
						}
						simulationDescriptors[i] = null;
						Diagnostics.LogWarning("Can't find the element '{0}' in database of simulation object.", SimulationDescriptorReferences[i]);
					}
				}
				else
				{
					// With no references an empty array is cached, not null, so the lookup happens
					// only once.
					simulationDescriptors = new SimulationDescriptor[0];
				}
			}
			return simulationDescriptors;
		}
	}

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] SimulationDescriptorReferences { get; set; }

	[XmlElement(Type = typeof(ParentSimulationDescriptorReference), ElementName = "ParentSimulationDescriptorReference")]
	public ParentSimulationDescriptorReference[] ParentSimulationDescriptors { get; set; }

	[XmlElement(Type = typeof(UnitAbilityReference), ElementName = "UnitAbilityReference")]
	public UnitAbilityReference[] UnitAbilities { get; set; }

	[XmlAttribute]
	public int UnitSkillPointCost { get; set; }
}
