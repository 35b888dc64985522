using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Xml;

/// <summary>
/// A unit ability, read from the UnitAbility database: the battle actions and targeting behaviours
/// it grants, those it adds at each of its levels, and the prerequisites that enable it. The static
/// names are the abilities the game's rules look for.
/// </summary>
public class UnitAbility : DatatableElement
{
	public static readonly StaticString ReadonlyColonize = new StaticString("UnitAbilityColonize");

	public static readonly StaticString ReadonlyDualWield = new StaticString("UnitAbilityDualWield");

	public static readonly StaticString ReadonlyHarbinger = new StaticString("UnitAbilityHarbinger");

	public static readonly StaticString ReadonlyLastStand = new StaticString("UnitAbilityLastStand");

	public static readonly StaticString ReadonlyParasite = new StaticString("UnitAbilityParasite");

	public static readonly StaticString ReadonlyPortableForge = new StaticString("UnitAbilityPortableForge");

	public static readonly StaticString ReadonlyRapidMutation = new StaticString("UnitAbilityRapidMutation");

	public static readonly StaticString ReadonlyResettle = new StaticString("UnitAbilityResettle");

	public static readonly StaticString ReadonlySpy = new StaticString("UnitAbilitySpy");

	public static readonly StaticString ReadonlyUnsalable = new StaticString("UnitAbilityUnsalable");

	public static readonly StaticString UnitAbilityInstantHeal = new StaticString("UnitAbilityInstantHeal");

	private Prerequisite[] prerequisites;

	[XmlArray("AbilityLevels")]
	[XmlArrayItem(Type = typeof(UnitAbility.UnitAbilityLevelDefinition), ElementName = "AbilityLevel")]
	public UnitAbility.UnitAbilityLevelDefinition[] AbilityLevels { get; set; }

	[XmlElement(Type = typeof(XmlNamedReference), ElementName = "BattleActionUnitReference")]
	public XmlNamedReference[] BattleActionUnitReferences { get; set; }

	[XmlElement(Type = typeof(XmlNamedReference), ElementName = "BattleTargetingUnitBehaviorWeightsReference")]
	public XmlNamedReference[] BattleTargetingUnitBehaviorWeightsReferences { get; set; }

	[XmlElement(typeof(InterpreterPrerequisite))]
	[XmlElement(typeof(PathPrerequisite))]
	[XmlElement(typeof(DownloadableContentPrerequisite))]
	public Prerequisite[] Prerequisites
	{
		get
		{
			// An ability that its data gives no prerequisite has none.
			return this.prerequisites ?? new Prerequisite[0];
		}
		set
		{
			this.prerequisites = value;
		}
	}

	/// <summary>
	/// What one level of the ability adds to what the ability grants at every level.
	/// </summary>
	public class UnitAbilityLevelDefinition
	{
		[XmlAttribute("Level")]
		public int Level { get; set; }

		[XmlElement(Type = typeof(XmlNamedReference), ElementName = "BattleActionUnitReference")]
		public XmlNamedReference[] BattleActionUnitReferences { get; set; }

		[XmlElement(Type = typeof(XmlNamedReference), ElementName = "BattleTargetingUnitBehaviorWeightsReference")]
		public XmlNamedReference[] BattleTargetingUnitBehaviorWeightsReferences { get; set; }
	}
}
