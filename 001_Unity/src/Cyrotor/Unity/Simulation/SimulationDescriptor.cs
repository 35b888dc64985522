namespace Cyrotor.Unity.Simulation
{
	using System.Xml.Serialization;
	using Cyrotor.Unity.Framework;
	using Cyrotor.Unity.Simulation.SimulationModifierDescriptors;

	/// <summary>
	/// A named set of properties and modifiers that an object takes on when the descriptor is
	/// added to it; the object is then tagged with the descriptor's name. Type groups descriptors
	/// of one kind (for example "ClassUnit"), so an object can hold one descriptor of a type.
	/// </summary>
	public class SimulationDescriptor : IDatatableElement
	{
		public SimulationDescriptor()
		{
			this.Name = StaticString.Empty;
			this.Type = StaticString.Empty;
		}

		public SimulationDescriptor(StaticString name, StaticString type, SimulationPropertyDescriptor[] propertyDescriptors, SimulationModifierDescriptor[] modifierDescriptors)
		{
			this.Name = name;
			this.Type = type ?? StaticString.Empty;
			this.SimulationPropertyDescriptors = propertyDescriptors;
			this.SimulationModifierDescriptors = modifierDescriptors;
		}

		[XmlIgnore]
		public StaticString Name { get; set; }

		[XmlIgnore]
		public StaticString Type { get; set; }

		[XmlAttribute]
		public bool IsSerializable { get; set; }

		[XmlArray("SimulationPropertyDescriptors")]
		[XmlArrayItem("SimulationPropertyDescriptor", typeof(SimulationPropertyDescriptor))]
		[XmlArrayItem("SimulationPropertyDescriptor_Proportional", typeof(SimulationPropertyDescriptor_Proportional))]
		public SimulationPropertyDescriptor[] SimulationPropertyDescriptors { get; set; }

		[XmlArray("SimulationModifierDescriptors")]
		[XmlArrayItem("SimulationModifierDescriptor", typeof(SingleSimulationModifierDescriptor))]
		[XmlArrayItem("BinarySimulationModifierDescriptor", typeof(BinarySimulationModifierDescriptor))]
		[XmlArrayItem("CountSimulationModifierDescriptor", typeof(CountSimulationModifierDescriptor))]
		public SimulationModifierDescriptor[] SimulationModifierDescriptors { get; set; }

		[XmlAttribute("Name")]
		public string XmlSerializableName
		{
			get
			{
				return (string)this.Name;
			}

			set
			{
				this.Name = new StaticString(value);
			}
		}

		[XmlAttribute("Type")]
		public string XmlSerializableType
		{
			get
			{
				return (string)this.Type;
			}

			set
			{
				this.Type = new StaticString(value);
			}
		}

		public override string ToString()
		{
			return (string)this.Name;
		}
	}
}
