using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Xml;

/// <summary>
/// A unit body, read from the UnitBodyDefinition database: what every unit design built on it
/// shares (its costs and descriptors as a constructible element, its abilities, rank, default
/// equipment, the faction affinity that unlocks it, its battle parameters) and the stances its
/// pawn takes on the map.
/// </summary>
public class UnitBodyDefinition : ConstructibleElement
{
	public static readonly string ReadOnlyCategory = "UnitBody";

	public UnitBodyDefinition()
	{
		this.Category = UnitBodyDefinition.ReadOnlyCategory;
	}

	/// <summary>
	/// The faction affinity whose factions unlock the body; null when any faction may.
	/// </summary>
	[XmlElement(Type = typeof(XmlNamedReference), ElementName = "Affinity")]
	public XmlNamedReference Affinity { get; set; }

	[XmlElement(Type = typeof(UnitAbilityReference), ElementName = "UnitAbilityReference")]
	public UnitAbilityReference[] UnitAbilities { get; set; }

	[XmlElement(Type = typeof(UnitBodyDefinition.BattleParameters), ElementName = "UnitBodyBattleParameters")]
	public UnitBodyDefinition.BattleParameters UnitBodyBattleParameters { get; set; }

	/// <summary>
	/// The pawn's stances; a later stance whose prerequisites hold wins over an earlier one.
	/// </summary>
	[XmlArray("UnitBodyStances")]
	[XmlArrayItem(Type = typeof(UnitBodyDefinition.Stance), ElementName = "UnitBodyStance")]
	public UnitBodyDefinition.Stance[] UnitBodyStances { get; set; }

	/// <summary>
	/// Prerequisites every design of the body must meet, on top of the design's own; held in their
	/// own element, apart from the body's prerequisites, which use the same element names.
	/// </summary>
	[XmlArray("UnitDesignPrerequisites")]
	[XmlArrayItem(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
	[XmlArrayItem(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	[XmlArrayItem(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlArrayItem(Type = typeof(DownloadableContentPrerequisite), ElementName = "DownloadableContentPrerequisite")]
	public Prerequisite[] UnitDesignPrerequisites { get; set; }

	/// <summary>
	/// The slots of the body and the items it carries by default.
	/// </summary>
	[XmlElement(Type = typeof(UnitEquipmentSet), ElementName = "UnitEquipmentSet")]
	public UnitEquipmentSet UnitEquipmentSet { get; set; }

	[XmlElement(Type = typeof(XmlNamedReference), ElementName = "UnitRankReference")]
	public XmlNamedReference UnitRankReference { get; set; }

	/// <summary>
	/// What the body brings to battle: the actions its units may use (given to the user, or
	/// acting on the unit) and the weights of its targeting behaviours.
	/// </summary>
	public class BattleParameters
	{
		[XmlElement(Type = typeof(XmlNamedReference), ElementName = "BattleActionUnitReference")]
		public XmlNamedReference[] BattleActionUnitReferences { get; set; }

		[XmlElement(Type = typeof(XmlNamedReference), ElementName = "BattleActionUserReference")]
		public XmlNamedReference[] BattleActionUserReferences { get; set; }

		[XmlElement(Type = typeof(XmlNamedReference), ElementName = "BattleTargetingUnitBehaviorWeightsReference")]
		public XmlNamedReference[] BattleTargetingUnitBehaviorWeightsReferences { get; set; }
	}

	/// <summary>
	/// One stance of the pawn: the items shown on it (each from the equipment slot of that name)
	/// and the simulation paths the unit must match for the stance to be taken.
	/// </summary>
	public class Stance
	{
		[XmlElement(Type = typeof(UnitBodyDefinition.Attachment), ElementName = "Attachment")]
		public UnitBodyDefinition.Attachment[] Attachments { get; set; }

		[XmlElement(Type = typeof(UnitBodyDefinition.SimulationPathPrerequisite), ElementName = "SimulationPathPrerequisite")]
		public UnitBodyDefinition.SimulationPathPrerequisite[] SimulationPathPrerequisites { get; set; }
	}

	/// <summary>
	/// An item shown on the pawn: the mapping of its prefab, the equipment slot it comes from, its
	/// scale (zero or less keeps the prefab's) and the bone it is held by, if any.
	/// </summary>
	public class Attachment
	{
		[XmlElement(Type = typeof(XmlNamedReference), ElementName = "Bone")]
		public XmlNamedReference Bone { get; set; }

		[XmlAttribute("Mapping")]
		public string Mapping { get; set; }

		[XmlAttribute("Scale")]
		public float Scale { get; set; }

		[XmlAttribute("Slot")]
		public string Slot { get; set; }
	}

	public class SimulationPathPrerequisite
	{
		[XmlText]
		public string Path { get; set; }
	}
}
