/*
 * Defines a diplomatic ability as a datatable element read from XML under the name
 * DiplomaticAbility. It carries the simulation descriptors the ability applies, resolved from
 * references whenever Descriptors is read, and two prerequisite gates. CheckPrerequisites tests
 * general prerequisites against one simulation object, and CheckDiplomaticAbilityPrerequisites
 * tests diplomatic prerequisites against a pair of empires. The static fields hold the names of
 * built-in abilities.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Linq.Expressions;
using System.Xml;
using System.Xml.Serialization;

[XmlRoot("DiplomaticAbility")]
[XmlType("DiplomaticAbility")]
public class DiplomaticAbilityDefinition : DatatableElement
{
	public DiplomaticAbilityDefinition()
	{
	}
	/// <summary>
	/// Names of built-in abilities, kept as StaticString values so they can be compared against a
	/// definition's Name.
	/// </summary>
	public static readonly StaticString AttackArmies = "AttackArmies";
	public static readonly StaticString AttackCities = "AttackCities";
	public static readonly StaticString BlackSpot = "BlackSpot";
	public static readonly StaticString BlackSpotVictim = "BlackSpotVictim";
	public static readonly StaticString CloseBorders = "CloseBorders";
	public static readonly StaticString ColdWarAttackArmies = "ColdWarAttackArmies";
	public static readonly StaticString MapExchange = "MapExchange";
	public static readonly StaticString MarketBan = "MarketBan";
	public static readonly StaticString NoAggression = "NoAggression";
	public static readonly StaticString ImmuneToDefensiveImprovements = "ImmuneToDefensiveImprovements";
	public static readonly StaticString PassThroughArmies = "PassThroughArmies";
	public static readonly StaticString PassThroughCities = "PassThroughCities";
	public static readonly StaticString PrestigeForKill = "PrestigeForKill";
	public static readonly StaticString PrestigeTrend = "PrestigeTrend";
	public static readonly StaticString ShareRoads = "ShareRoads";
	public static readonly StaticString SiegeCities = "SiegeCities";
	public static readonly StaticString VisionExchange = "VisionExchange";
	public static readonly StaticString CommercialAgreement = "CommercialAgreement";
	public static readonly StaticString ResearchAgreement = "ResearchAgreement";
	public static readonly StaticString TradeRoute = "TradeRoute";
	public static readonly StaticString ColdLeverage = "ColdLeverage";
	/// <summary>
	/// Backing store passed by ref to the descriptor helper, which can assign the resolved array to
	/// it.
	/// </summary>
	private SimulationDescriptor[] descriptors;
	[XmlIgnore]
	public SimulationDescriptor[] Descriptors
	{
		get
		{
			return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.SimulationDescriptorReferences, ref this.descriptors);
		}
	}
	[XmlAttribute("NotifyVisibilityHasChanged")]
	public bool NotifyVisibilityHasChanged { get; set; }
	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] SimulationDescriptorReferences { get; set; }
	/// <summary>
	/// Only DownloadableContentPrerequisite elements are mapped here, so those are the only entries
	/// this array gets from XML.
	/// </summary>
	[XmlElement(Type = typeof(DownloadableContentPrerequisite), ElementName = "DownloadableContentPrerequisite")]
	public Prerequisite[] Prerequisites { get; set; }
	[XmlElement(Type = typeof(DiplomaticAbilityPrerequisite), ElementName = "DiplomaticAbilityPrerequisite")]
	public DiplomaticPrerequisite[] DiplomaticPrerequisites { get; set; }
	/// <summary>
	/// 外交効果の前提条件を確認します
	/// </summary>
	/// <param name="relationOwnerEmpire">外交効果の所有者</param>
	/// <param name="relationOtherEmpire">対象のEmpire</param>
	public bool CheckDiplomaticAbilityPrerequisites(Empire relationOwnerEmpire, Empire relationOtherEmpire)
	{
		// With no diplomatic prerequisites, the ability is always available between the two
		// empires.
		if (DiplomaticPrerequisites == null || DiplomaticPrerequisites.Length <= 0)
		{
			return true;
		}

		foreach (DiplomaticPrerequisite diplomaticPrerequisite in DiplomaticPrerequisites)
		{
			// Entries of any other DiplomaticPrerequisite type are skipped, not checked.
			var prerequisite = diplomaticPrerequisite as DiplomaticAbilityPrerequisite;
			if (prerequisite != null)
			{
				// A prerequisite that names this same ability is ignored with a warning instead of
				// being evaluated.
				if(prerequisite.DiplomaticAbilityName == Name)
				{
					Cyrotor.Diagnostics.LogWarning("DiplomaticAbility excluding it's ownself should not exist");
					continue;
				}
				// The owner provides and the other receives; the prerequisite's TargetRelation picks
				// which of their relations it reads.
				// All prerequisites must pass; the first failure ends the check.
				if (!prerequisite.Check(relationOwnerEmpire, relationOtherEmpire))
				{
					return false;
				}
			}
		}

		// Example: given a self-naming entry and one entry that passes, the loop skips the first,
		// checks the second and returns true.
		return true;
	}
	public bool CheckPrerequisites(SimulationObject context)
	{
		if (this.Prerequisites == null || this.Prerequisites.Length <= 0)
		{
			return true;
		}
		// Every prerequisite must pass on the same context; for example, with three entries where
		// the second fails, it returns false without checking the third.
		for (int i = 0; i < this.Prerequisites.Length; i++)
		{
			if (!this.Prerequisites[i].Check(context))
			{
				return false;
			}
		}
		return true;
	}
}
