/*
 * Describes game modifiers loaded from XML as a datatable element. Each modifier lists descriptor
 * type names to remove and a set of effect blocks. Each effect block can be narrowed by
 * personality references, a player type filter and prerequisites, and it names simulation
 * descriptors through references that are resolved on request. Static helpers build reference
 * names by prefixing a difficulty, speed or minor faction difficulty value.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Xml;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

public class GameModifierDefinition : DatatableElement
{
	[XmlElement("DescriptorTypeToRemove")]
	public string[] DescriptorTypesToRemove { get; set; }

	[XmlElement("Effects")]
	public GameModifierDefinition.Effects[] EffectsList { get; set; }

	/// <summary>
	/// The value is formatted through its ToString, so a value whose text is Hard yields
	/// GameDifficultyHard.
	/// </summary>
	public static string GetGameDifficultyReference(StaticString gameDifficulty)
	{
		return string.Format("GameDifficulty{0}", gameDifficulty);
	}

	public static string GetGameSpeedReference(StaticString gameSpeed)
	{
		return string.Format("GameSpeed{0}", gameSpeed);
	}

	public static string GetMinorFactionDifficultyReference(StaticString minorFactionDifficulty)
	{
		return string.Format("MinorFactionDifficulty{0}", minorFactionDifficulty);
	}

	public static string GetFactionAffinityReference()
	{
		return "PersonalityAffinity";
	}

	public class Effects
	{
		[XmlElement(Type = typeof(XmlNamedReference), ElementName = "PersonalityReference")]
		public XmlNamedReference[] PersonalityReferences { get; set; }

		/// <summary>
		/// With this default, XmlSerializer leaves the attribute out when writing a filter of
		/// Unset.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(PlayerType.Unset)]
		public PlayerType PlayerTypeFilter { get; set; }

		[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
		[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
		public Prerequisite[] Prerequisites { get; set; }

		/// <summary>
		/// The private simulationDescriptors field is passed by reference, so the helper can read
		/// it and assign it along with converting the XML references.
		/// </summary>
		public SimulationDescriptor[] SimulationDescriptors
		{
			get
			{
				return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.simulationDescriptors);
			}
		}

		[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
		public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

		private SimulationDescriptor[] simulationDescriptors;
	}
}
