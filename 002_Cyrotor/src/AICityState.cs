/*
 * Holds one AI city state definition read from XML: prerequisites of mixed kinds, agent modifiers,
 * numeric tuning attributes and named groups of parameter modifiers. The name is serialized
 * through a string property. Callers can fetch a group's modifiers by name, and can ask whether
 * the state is enabled for an empire.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.AI;
using Cyrotor;

public class AICityState : IDatatableElement
	{
		public static StaticString ExpansionParameterModifier = "Expansion";


		public static StaticString ProductionParameterModifier = "Production";

		public AICityState()
		{
			this.UnitBoost = 0f;
		}

		/// <summary>
		/// These attributes map each XML element name to a concrete Prerequisite subclass, so one
		/// array can hold mixed prerequisite kinds.
		/// </summary>
		[XmlElement(Type = typeof(DownloadableContentPrerequisite), ElementName = "DownloadableContentPrerequisite")]
		[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
		[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
		public Prerequisite[] Prerequisites { get; set; }

		public AgentModifier[] AgentModifiers { get; set; }

		[XmlAttribute]
		public float ExtensionGlobalPriority { get; set; }

		[XmlAttribute]
		public int ExtensionProductionFrequency { get; set; }

		[XmlAttribute]
		public float IncreaseUnitProductionUrgenceByTurn { get; set; }

		[XmlAttribute]
		public bool IsAmasRequired { get; set; }

		[XmlAttribute]
		public bool IsGuiCompliant { get; set; }

		[XmlIgnore]
		public StaticString Name { get; private set; }

		[XmlAttribute]
		public int NetPopulationForSettlerPreRequisit { get; set; }

		[XmlElement(Type = typeof(ParameterModifierGroupDefinition), ElementName = "ParameterModifiers")]
		public ParameterModifierGroupDefinition[] ParameterModifierGroups { get; set; }

		[XmlAttribute]
		public float UnitBoost { get; set; }

		/// <summary>
		/// Name itself is excluded from XML, so this string property carries it as the "Name"
		/// attribute and converts to and from StaticString.
		/// </summary>
		[XmlAttribute("Name")]
		public string XmlSerializableName
		{
			get
			{
				return this.Name;
			}
			set
			{
				this.Name = value;
			}
		}

		/// <summary>
		/// Expects ParameterModifierGroups to be set. It scans the groups in order and returns the
		/// modifiers of the first group whose name matches. It returns null when no group matches.
		/// </summary>
		public AIParameter.AIModifier[] GetParameterModiferByName(StaticString name)
		{
			for (int i = 0; i < this.ParameterModifierGroups.Length; i++)
			{
				if (this.ParameterModifierGroups[i].Name == name)
				{
					return this.ParameterModifierGroups[i].ParameterModifiers;
				}
			}
			return null;
		}

		/// <summary>
		/// Only the state named "AdministrationSpecialization_Research" can be disabled. It returns
		/// false once the empire's DepartmentOfScience reports that all research is completed.
		/// Every other name returns true.
		/// </summary>
		public bool IsEnable(Empire empire)
		{
			if (!(this.Name != "AdministrationSpecialization_Research"))
			{
				DepartmentOfScience agency = empire.GetAgency<DepartmentOfScience>();
				Diagnostics.Assert(agency != null);
				if (agency.AllResearchCompleted)
				{
					return false;
				}
			}
			return true;
		}
	}
