/*
 * Faction trait definition read from XML. It holds cost, family, flags, prerequisites, commands,
 * sub-trait references and simulation descriptor references, and string-typed Xml properties
 * convert StaticString and array members to attributes and elements. References are resolved on
 * access through helpers that receive cache fields by ref. EnumerableTraits flattens traits
 * together with all their nested sub-traits. CheckPrerequisites first consults the
 * content-restriction service, then repeats that flattening over an affinity and the chosen
 * traits, and tests this trait's prerequisite names against the result, using CheckDLCPrerequisite
 * for dlc: entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

public class FactionTrait : IDatatableElement, ICategoryProvider, IDescriptorEffectProvider
{
	public static readonly StaticString FactionTraitBrokenLords2 = new StaticString("FactionTraitBrokenLords2");
	public static readonly StaticString FactionTraitReplicants1 = new StaticString("FactionTraitReplicants1");
	public static readonly StaticString FactionTraitFlames3 = new StaticString("FactionTraitFlames3");
	public static readonly StaticString FactionTraitToxicLands = new StaticString("FactionTraitToxicLands");
	public static readonly StaticString FactionTraitBrokenLordsHeatWave = new StaticString("FactionTraitBrokenLordsHeatWave");

	[GuiAttribute]
	public virtual StaticString Category
	{
		// Every instance reports the same fixed category; the property is virtual so a subclass
		// can supply another.
		get { return "FactionTrait"; }
	}

	[XmlElement(Type = typeof (Command), ElementName = "Command")]
	public Command[] Commands { get; set; }

	[XmlAttribute, GuiAttribute]
	public int Cost { get; set; }

	[XmlIgnore]
	public StaticString DefaultClass
	{
		get { return "ClassEmpire"; }
	}

	[XmlIgnore]
	public SimulationDescriptor[] Descriptors
	{
		get { return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.SimulationDescriptorReferences, ref this.descriptors); }
	}

	[XmlAttribute, GuiAttribute]
	public string Family { get; set; }

	[XmlIgnore, GuiAttribute]
	public bool IsAffinityRelated
	{
		get
		{
			// This is a case-sensitive prefix test on the name: a Name of AffinityX gives true,
			// while xAffinity gives false.
			if (this.Name.ToString().StartsWith("Affinity"))
			{
				return true;
			}

			return false;
		}
	}

	[XmlAttribute("Hidden"), GuiAttribute]
	public bool IsHidden { get; set; }

	[XmlAttribute("Custom"), GuiAttribute]
	public bool IsCustom { get; set; }

	[XmlAttribute("HiddenOnFailPrerequisites"), GuiAttribute]
	public bool HiddenOnFailPrerequisites { get; set; }

	/// <summary>
	/// When true, CheckPrerequisites accepts the trait if any single prerequisite holds and clears
	/// the failure text; otherwise every prerequisite must hold.
	/// </summary>
	[XmlAttribute("ValidWithAtLeastOnePrerequisite"), GuiAttribute]
	public bool ValidWithAtLeastOnePrerequisite { get; set; }

	[XmlAttribute, GuiAttribute]
	public float Level { get; set; }

	[XmlIgnore]
	public StaticString Name { get; set; }

	[XmlElement(ElementName = "OptionDefinitionConstraint", Type = typeof(OptionDefinitionConstraint))]
	public OptionDefinitionConstraint[] OptionDefinitionConstraints { get; set; }

	/// <summary>
	/// Each entry names a trait that must be present. A leading ! requires its absence, and a dlc:
	/// prefix sends the entry to CheckDLCPrerequisite instead of the name lookup.
	/// </summary>
	[XmlIgnore, GuiAttribute]
	public string[] Prerequisites { get; set; }

	[XmlAttribute, GuiAttribute]
	public string Root { get; set; }

	[XmlAttribute]
	public string SeasonType { get; set; }

	[XmlIgnore]
	public virtual StaticString SubCategory { get; protected set; }

	[XmlElement(Type = typeof (XmlNamedReference), ElementName = "SubTrait")]
	public XmlNamedReference[] SubTraitReferences { get; set; }

	[XmlIgnore]
	public FactionTrait[] SubTraits
	{
		// Resolves SubTraitReferences on read, with the subtraits field as the by-ref store; both
		// flattening loops read it only when references exist.
		get { return XmlNamedReference.GetInstancesFromXmlReferences<FactionTrait>(this.SubTraitReferences, ref this.subtraits); }
	}

	[XmlElement(Type = typeof (SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] SimulationDescriptorReferences { get; set; }

	[XmlElement(Type = typeof(FactionTraitTooltipOverride), ElementName = "FactionTraitTooltipOverride"), GuiAttribute]
	public FactionTraitTooltipOverride TooltipOverride { get; set; }

	[XmlElement("Prerequisites")]
	public string XmlSerializablePrerequisites
	{
		get
		{
			// The backing string is reset before each rebuild, so a null or empty Prerequisites
			// array leaves it empty instead of holding an older value.
			this.xmlSerializablePrerequisites = string.Empty;
			if (this.Prerequisites == null)
			{
				return string.Empty;
			}

			if (this.Prerequisites.Length == 0)
			{
				return string.Empty;
			}

			this.xmlSerializablePrerequisites = string.Join(",", this.Prerequisites);
			return this.xmlSerializablePrerequisites;
		}

		set
		{
			this.xmlSerializablePrerequisites = value;
			this.Prerequisites = this.xmlSerializablePrerequisites.Split(Cyrotor.String.Separators, StringSplitOptions.RemoveEmptyEntries);
		}
	}

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get { return this.Name; }
		set { this.Name = value; }
	}

	[XmlAttribute("SubCategory")]
	public string XmlSerializableSubCategory
	{
		get { return this.SubCategory; }
		set { this.SubCategory = value; }
	}

	/// <summary>
	/// Overload for passing traits directly; a null array throws before any flattening starts.
	/// </summary>
	public static IEnumerable<FactionTrait> EnumerableTraits(params FactionTrait[] factionTraits)
	{
		if (factionTraits == null)
			throw new ArgumentNullException("factionTraits");
		return EnumerableTraits((IEnumerable<FactionTrait>)factionTraits);
	}

	/// <summary>
	/// Returns the input traits followed by every nested sub-trait reached through
	/// SubTraitReferences, breadth first, each added once; null inputs stay in the list but are not
	/// expanded.
	/// </summary>
	public static IEnumerable<FactionTrait> EnumerableTraits(IEnumerable<FactionTrait> factionTraits)
	{
		if (factionTraits == null)
			throw new ArgumentNullException("factionTraits");
		var allTraits = new List<FactionTrait>(factionTraits);
		int index = 0;
		var buffer = new List<FactionTrait>();
		// index keeps its value across passes, so each pass scans only the traits appended by the
		// previous one. Cycles still end: if A lists B and B lists A, pass one appends B, pass two
		// finds A already present and appends nothing, and pass three scans nothing and leaves
		// buffer empty, giving [A, B].
		do
		{
			buffer.Clear();
			for (; index < allTraits.Count; index++)
			{
				FactionTrait trait = allTraits[index];
				if (trait == null)
				{
					continue;
				}

				if (trait.SubTraitReferences != null && trait.SubTraitReferences.Length > 0)
				{
					buffer.AddRange(trait.SubTraits);
				}
			}
			// Distinct and Except use Equals, which FactionTrait does not override, so duplicates
			// are matched by reference.
			buffer = buffer.Distinct().ToList();
			allTraits.AddRange(buffer.Except(allTraits));
		} while (buffer.Count != 0);
		return allTraits;
	}

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		for (int i = 0; i < this.Descriptors.Length; i++)
		{
			yield return this.Descriptors[i];
		}

		yield break;
	}

	[GuiAttribute]
	public bool CheckPrerequisites(FactionAffinity affinity, FactionTrait[] factionTraits, ref string failures)
	{
		// Stays true when no content service is registered; it later becomes the result once
		// combined with the prerequisite outcome.
		bool downloadableContentRestrictionPresence = true;

		// Check DLC Content
		IDownloadableContentService downloadableContentService = Services.GetService<IDownloadableContentService>();
		if (downloadableContentService != null)
		{
			// A failed lookup is treated like a reported restriction: the reason is appended and
			// the method returns before prerequisites are examined.
			if (!downloadableContentService.TryCheckAgainstRestrictions(DownloadableContentRestrictionCategory.FactionTrait, this.Name, out downloadableContentRestrictionPresence) || !downloadableContentRestrictionPresence)
			{
				if (string.IsNullOrEmpty(failures))
				{
					failures = string.Empty;
				}
				else
				{
					failures = failures + ",";
				}
				failures = failures + "DownloadableContentRestriction";

				return false;
			}
		}

		// Check standard prerequisites
		if (this.Prerequisites != null && this.Prerequisites.Length > 0)
		{
			// Flatten traits
			List<FactionTrait> actualTraits = new List<FactionTrait>();
			if (affinity != null)
			{
				actualTraits.Add(affinity);
			}

			if (factionTraits != null)
			{
				actualTraits.AddRange(factionTraits);
			}

			// Uses the same breadth-first flattening as EnumerableTraits, so a prerequisite can be
			// met by the affinity or by any nested sub-trait.
			int index = 0;
			List<FactionTrait> buffer = new List<FactionTrait>();
			do
			{
				buffer.Clear();
				for (; index < actualTraits.Count; index++)
				{
					FactionTrait trait = actualTraits[index];
					if (trait == null)
					{
						continue;
					}

					if (trait.SubTraitReferences != null && trait.SubTraitReferences.Length > 0)
					{
						buffer.AddRange(trait.SubTraits);
					}
				}
				buffer = buffer.Distinct().ToList();
				actualTraits.AddRange(buffer.Except(actualTraits));
			} while (buffer.Count != 0);

			List<FactionTrait> flattenFactionTraits = actualTraits;
			List<string> xmlNamedReferenceFLattenTraits = flattenFactionTraits.Select<FactionTrait, string>(trait => trait.Name).ToList();

			// oneDLCTrue records whether any prerequisite held, DLC or not; allPrerequisitesTrue
			// records whether all did.
			bool oneDLCTrue = false;
			bool allPrerequisitesTrue = true;
			for (int i = 0; i < this.Prerequisites.Length; i++)
			{
				string prerequisiteToTest = this.Prerequisites[i];
				bool valueToTestAgainst = true;

				// handle not operator
				if (prerequisiteToTest.StartsWith("!"))
				{
					valueToTestAgainst = false;
					prerequisiteToTest = prerequisiteToTest.Substring(1);
				}

				// Handle dlc:, not flat string (so that it's localized)
				if (prerequisiteToTest.StartsWith("dlc:"))
				{
					bool dlcRestrictionOk = false;
					// CheckDLCPrerequisite takes no argument; it evaluates the first entry in
					// Prerequisites that begins with dlc:.
					dlcRestrictionOk = CheckDLCPrerequisite();

					// On a mismatch, the entry is appended to failures, with ! restored for
					// negated entries, and the set is marked as not fully met.
					if (valueToTestAgainst != dlcRestrictionOk)
					{
						if (!string.IsNullOrEmpty(failures))
						{
							failures = failures + ",";
						}
						if (valueToTestAgainst == false)
						{
							failures = failures + "!";
						}
						failures = failures + prerequisiteToTest;

						allPrerequisitesTrue = false;
					}
					else
					{
						oneDLCTrue = true;
					}
				}
				// This is not a DLC restriction
				else
				{
					// Example: with flattened names [Affinity1, T2], prerequisite T2 holds, while
					// !Affinity1 fails and appends "!Affinity1".
					if (valueToTestAgainst != xmlNamedReferenceFLattenTraits.Contains(prerequisiteToTest))
					{
						if (!string.IsNullOrEmpty(failures))
						{
							failures = failures + ",";
						}
						if (valueToTestAgainst == false)
						{
							failures = failures + "!";
						}
						failures = failures + prerequisiteToTest;

						allPrerequisitesTrue = false;
					}
					else
					{
						oneDLCTrue = true;
					}
				}
			}

			// Example: prerequisites {"!X", "Y"} with owned traits X and Y leave failures as "!X".
			// In this mode, Y holding clears failures and the method returns true; in the other
			// mode it returns false and reports "!X".
			if (this.ValidWithAtLeastOnePrerequisite)
			{
				if (downloadableContentRestrictionPresence)
				{
					if (oneDLCTrue)
					{
						// This clears the whole string, including any text the caller passed in.
						failures = string.Empty;
					}
				}
				downloadableContentRestrictionPresence &= oneDLCTrue;
			}
			else
			{
				downloadableContentRestrictionPresence &= allPrerequisitesTrue;
			}
		}

		return downloadableContentRestrictionPresence;
	}

	/// <summary>
	/// Returns true when no entry starts with dlc:. Otherwise it returns the outcome for the first
	/// such entry only, and a name after dlc: that is not in the switch yields false.
	/// </summary>
	public bool CheckDLCPrerequisite()
	{
		if (this.Prerequisites != null && this.Prerequisites.Length > 0)
		{
			IDownloadableContentService downloadableContentService = Services.GetService<IDownloadableContentService>();

			for (int i = 0; i < this.Prerequisites.Length; i++)
			{
				string prerequisiteToTest = this.Prerequisites[i];

				// Handle dlc:, not flat string (so that it's localized)
				if (prerequisiteToTest.StartsWith("dlc:"))
				{
					bool dlcRestrictionOk = false;

					// Found restriction
					string dlcFounder = prerequisiteToTest.Substring(4);
					switch (dlcFounder)
					{
						case "DungeonOfTheEndlessFounderPack":
							dlcRestrictionOk = DownloadableContent.DungeonOfTheEndlessFounderPack.IsSubscribed;
							break;
						case "FounderPack":
							dlcRestrictionOk = DownloadableContent.FounderPack.IsSubscribed;
							break;
						case "ReplicantsPack":
							// Packs checked through the service count as unavailable when no
							// service is registered.
							if (downloadableContentService != null)
							{
								dlcRestrictionOk = downloadableContentService.IsShared(DownloadableContent11.ReadOnlyName);
							}
							break;
						case "WinterShiftersPack":
							if (downloadableContentService != null)
							{
								dlcRestrictionOk = downloadableContentService.IsShared(DownloadableContent13.ReadOnlyName);
							}
							break;
						case "NavalPack":
							if (downloadableContentService != null)
							{
								dlcRestrictionOk = downloadableContentService.IsShared(DownloadableContent16.ReadOnlyName);
							}
							break;
						case "SummerFlamesPack":
							if (downloadableContentService != null)
							{
								dlcRestrictionOk = downloadableContentService.IsShared(DownloadableContent19.ReadOnlyName);
							}
							break;
					}
					return dlcRestrictionOk;
				}
			}
		}
		return true;
	}

	#region Nested Types

	/// <summary>
	/// A named command whose arguments are an array in code and a single separated string in the
	/// XML Arguments attribute.
	/// </summary>
	public class Command
	{
		[XmlIgnore]
		public string[] Arguments { get; set; }

		[XmlAttribute("Name")]
		public string Name { get; set; }

		[XmlAttribute("Arguments")]
		public string XmlSerializableArguments
		{
			get
			{
				if (this.Arguments != null)
				{
					// Items are joined with the first separator, with none after the last item;
					// null Arguments give an empty string.
					StringBuilder stringBuilder = new StringBuilder();
					for (int i = 0; i < this.Arguments.Length; i++)
					{
						stringBuilder.Append(this.Arguments[i]);
						if (i < this.Arguments.Length - 1)
						{
							stringBuilder.Append(Cyrotor.String.Separators[0]);
						}
					}

					return stringBuilder.ToString();
				}

				return string.Empty;
			}

			// Splitting drops empty pieces, so a round trip loses empty arguments.
			set { this.Arguments = value.Split(Cyrotor.String.Separators, StringSplitOptions.RemoveEmptyEntries); }
		}
	}

	[AttributeUsage(AttributeTargets.All)]
	public class GuiAttributeAttribute : Attribute
	{
	}

	#endregion

	#region Fields

	private SimulationDescriptor[] descriptors;

	[XmlIgnore]
	private FactionTrait[] subtraits;

	private string xmlSerializablePrerequisites = string.Empty;

	#endregion
}

/// <summary>
/// Pairs an override name with whether it refers to a constructible or a technology; FactionTrait
/// reads it as TooltipOverride.
/// </summary>
public class FactionTraitTooltipOverride
{
	public enum OverrideType
	{
		Constructible,
		Technology,
	}

	[XmlIgnore]
	public StaticString OverrideName { get; set; }

	[XmlAttribute]
	public OverrideType Type { get; set; }

	[XmlAttribute("OverrideName")]
	public string XmlSerializableOverrideName
	{
		get { return OverrideName; }
		set { OverrideName = value; }
	}
}
