namespace Cyrotor.Unity.Simulation
{
	using System.Collections.Generic;
	using System.Xml.Serialization;
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// The name of a SimulationDescriptor, as data files refer to one; it converts to and from
	/// the name.
	/// </summary>
	public struct SimulationDescriptorReference
	{
		private StaticString name;

		public SimulationDescriptorReference(StaticString name)
		{
			this.name = name;
		}

		public SimulationDescriptorReference(string name)
		{
			this.name = new StaticString(name);
		}

		[XmlIgnore]
		public StaticString Name
		{
			get
			{
				return this.name ?? StaticString.Empty;
			}

			set
			{
				this.name = value;
			}
		}

		[XmlAttribute("Name")]
		public string XmlSerializableName
		{
			get
			{
				return (string)this.Name;
			}

			set
			{
				this.name = new StaticString(value);
			}
		}

		/// <summary>
		/// Resolves the references in the descriptor database, once: the result is cached in
		/// descriptors and given back on later calls. A name the database lacks is logged and left
		/// out; without references or without a database the result is an empty array.
		/// </summary>
		public static SimulationDescriptor[] GetSimulationDescriptorsFromXmlReferences(SimulationDescriptorReference[] references, ref SimulationDescriptor[] descriptors)
		{
			if (descriptors != null)
			{
				return descriptors;
			}

			if (references == null || references.Length == 0)
			{
				descriptors = new SimulationDescriptor[0];
				return descriptors;
			}

			IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
			if (database == null)
			{
				Diagnostics.LogError("The simulation descriptor database is missing; {0} references are left unresolved.", references.Length);
				return new SimulationDescriptor[0];
			}

			List<SimulationDescriptor> resolved = new List<SimulationDescriptor>(references.Length);
			for (int index = 0; index < references.Length; index++)
			{
				SimulationDescriptor descriptor;
				if (database.TryGetValue(references[index].Name, out descriptor))
				{
					resolved.Add(descriptor);
				}
				else
				{
					Diagnostics.LogWarning("The simulation descriptor '{0}' is missing from the database.", references[index].Name);
				}
			}

			descriptors = resolved.ToArray();
			return descriptors;
		}

		public static implicit operator StaticString(SimulationDescriptorReference reference)
		{
			return reference.Name;
		}

		public static implicit operator string(SimulationDescriptorReference reference)
		{
			return (string)reference.Name;
		}

		public static implicit operator SimulationDescriptorReference(StaticString name)
		{
			return new SimulationDescriptorReference(name);
		}

		public override string ToString()
		{
			return (string)this.Name;
		}
	}
}
