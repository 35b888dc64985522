/*
 * Holds a list of simulation descriptor names and a set of parent tags read from XML.
 * SimulationDescriptors turns the names into descriptors from the SimulationDescriptor database
 * the first time it is read, then keeps that array. ParentTags is stored in XML as one string
 * attribute.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Path;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class ParentSimulationDescriptorReference
{
	/// <summary>
	/// Filled by the first read that finds the database and then never rebuilt, so later changes to
	/// SimulationDescriptorReferences are not picked up.
	/// </summary>
	private SimulationDescriptor[] simulationDescriptors;

	public ParentSimulationDescriptorReference()
	{
	}

	[XmlAttribute]
	public bool IsTooltipHidden { get; set; }

	[XmlIgnore]
	public PathTokens ParentTags { get; set; }

	[XmlIgnore]
	public SimulationDescriptor[] SimulationDescriptors
	{
		get
		{
			if (this.simulationDescriptors == null)
			{
				IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
				if (database == null)
				{
					Diagnostics.LogError("Can't retrieve SimulationDescriptor database.");
					// The cache stays null here, so the next read tries the database again.
					return null;
				}
				// Same length and order as the references; a name missing from the database leaves
				// a null entry, so callers must check each element.
				this.simulationDescriptors = new SimulationDescriptor[this.SimulationDescriptorReferences.Length];
				for (int i = 0; i < this.SimulationDescriptorReferences.Length; i++)
				{
					SimulationDescriptor simulationDescriptor;
					if (database.TryGetValue(this.SimulationDescriptorReferences[i].Name, out simulationDescriptor))
					{
						this.simulationDescriptors[i] = simulationDescriptor;
					}
					else
					{
						this.simulationDescriptors[i] = null;
						Diagnostics.LogWarning("Can't find the element '{0}' in database of simulation object.", new object[]
						{
							this.SimulationDescriptorReferences[i]
						});
					}
				}
			}
			return this.simulationDescriptors;
		}
	}

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] SimulationDescriptorReferences { get; set; }

	[XmlAttribute("ParentTags")]
	public string XmlSerializableParentTags
	{
		get
		{
			if (this.ParentTags == null)
			{
				return string.Empty;
			}
			return this.ParentTags.ToString();
		}
		set
		{
			// Each set replaces the tokens with new ones parsed from the attribute, and an empty
			// attribute gives empty tokens.
			this.ParentTags = new PathTokens();
			this.ParentTags.Parse(value);
		}
	}
}
