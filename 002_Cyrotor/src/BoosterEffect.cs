/*
 * Describes one booster effect as loaded from XML: prerequisites, simulation descriptor
 * references, resource transfers and named commands. Descriptor references are resolved lazily
 * against the SimulationDescriptor database on the first read of SimulationDescriptors and then
 * cached. Command arguments are kept as a string array but serialized as a single separator-joined
 * attribute.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

public class BoosterEffect
{
	public class TransferResource
	{
		[XmlAttribute]
		public string ResourceName { get; set; }

		[XmlAttribute]
		public int Amount { get; set; }
	}

	public class Command
	{
		public const string CreateUnitCommand = "CreateUnit";

		[XmlIgnore]
		public string[] Arguments { get; set; }

		[XmlAttribute("Name")]
		public string Name { get; set; }

		[XmlAttribute("AllowGarrisonOverflow")]
		public bool AllowGarrisonOverflow { get; set; }

		[XmlAttribute("Arguments")]
		public string XmlSerializableArguments
		{
			get
			{
				if (this.Arguments == null)
				{
					return string.Empty;
				}
				StringBuilder builder = new StringBuilder();
				for (int i = 0; i < this.Arguments.Length; i++)
				{
					builder.Append(this.Arguments[i]);
					if (i < this.Arguments.Length - 1)
					{
						builder.Append(Cyrotor.String.Separators[0]);
					}
				}
				return builder.ToString();
			}
			set
			{
				// Splitting on every separator and dropping empty entries means empty arguments
				// are lost on a round trip, and an empty attribute yields an empty array.
				this.Arguments = value.Split(Cyrotor.String.Separators, StringSplitOptions.RemoveEmptyEntries);
			}
		}
	}

	/// <summary>
	/// Cache for the resolved descriptors, filled on the first successful read of
	/// SimulationDescriptors.
	/// </summary>
	private SimulationDescriptor[] simulationDescriptors;

	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlElement(Type = typeof(DownloadableContentPrerequisite), ElementName = "DownloadableContentPrerequisite")]
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	[XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
	public Prerequisite[] Prerequisites { get; set; }

	[XmlIgnore]
	public SimulationDescriptor[] SimulationDescriptors
	{
		get
		{
			// Resolution happens only once; after the cache is built, later reads return it even
			// if SimulationDescriptorReferences is reassigned.
			if (this.SimulationDescriptorReferences != null && this.simulationDescriptors == null)
			{
				IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
				if (database == null)
				{
					Diagnostics.LogError("Can't retrieve SimulationDescriptor database.");
					// The cache stays unset here, so a later read tries the database again.
					return null;
				}
				// The array is index-aligned with the references, so an unresolved reference
				// leaves a null slot instead of shifting later entries.
				this.simulationDescriptors = new SimulationDescriptor[this.SimulationDescriptorReferences.Length];
				for (int i = 0; i < this.SimulationDescriptorReferences.Length; i++)
				{
					SimulationDescriptor descriptor;
					if (database.TryGetValue(this.SimulationDescriptorReferences[i], out descriptor))
					{
						this.simulationDescriptors[i] = descriptor;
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

	[XmlElement]
	public BoosterEffect.TransferResource[] Transfer { get; set; }

	[XmlElement(Type = typeof(BoosterEffect.Command), ElementName = "Command")]
	public BoosterEffect.Command[] Commands { get; set; }
}
