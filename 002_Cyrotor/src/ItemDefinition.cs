/*
 * Defines an item type loaded from XML: its slots, ability references, audio id, base name and
 * hidden flag. Each Slot keeps XML-facing arrays and separate working copies, which the XML
 * setters fill and inheritance merging later grows. Slots is built on first read and cached in a
 * private field. It takes this definition's own XML slots, then adds the slots of each parent
 * definition it inherits from, merging slots whose first slot type matches. The ability queries
 * read AbilityReferences, which the base helper GetInheritPropertyValues resolves and caches in
 * unitAbilityReferences.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Xml;

public class ItemDefinition : ConstructibleElement, IUnitAbilityController
{
	/// <summary>
	/// Slot is a value type, so MergeSlot changes a copy, and callers must store the merged struct
	/// back, as GetInheritSlots does.
	/// </summary>
	public struct Slot
	{
		/// <summary>
		/// Working copy used by readers and grown by MergeSlot; it is a separate array, so merging
		/// never alters the XML-facing array.
		/// </summary>
		private SimulationDescriptorReference[] simulationDescriptorReferences;

		private Prerequisite[] prerequisites;

		private SimulationDescriptorReference[] xmlSerializableSimulationDescriptorReferences;

		private Prerequisite[] xmlSerializablePrerequisites;

		[XmlIgnore]
		public SimulationDescriptorReference[] SimulationDescriptorReferences => simulationDescriptorReferences;

		[XmlIgnore]
		public Prerequisite[] Prerequisites => prerequisites;

		[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
		public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences
		{
			get
			{
				return xmlSerializableSimulationDescriptorReferences;
			}
			set
			{
				xmlSerializableSimulationDescriptorReferences = value;
				// When the setter runs with null, the working array becomes empty rather than
				// null, so later merging and reading need no null check.
				if (xmlSerializableSimulationDescriptorReferences != null)
				{
					simulationDescriptorReferences = new SimulationDescriptorReference[xmlSerializableSimulationDescriptorReferences.Length];
					Array.Copy(xmlSerializableSimulationDescriptorReferences, simulationDescriptorReferences, xmlSerializableSimulationDescriptorReferences.Length);
				}
				else
				{
					simulationDescriptorReferences = new SimulationDescriptorReference[0];
				}
			}
		}

		[XmlIgnore]
		public StaticString SlotType
		{
			get
			{
				// Only the first slot type counts: SlotTypes {"Head", "Hand"} gives "Head", and a
				// missing or empty list gives an empty string.
				if (SlotTypes == null)
				{
					return string.Empty;
				}
				if (SlotTypes.Length == 0)
				{
					return string.Empty;
				}
				return SlotTypes[0];
			}
		}

		[XmlIgnore]
		public StaticString[] SlotTypes { get; set; }

		/// <summary>
		/// Only these four prerequisite element types are read; the setter copies them into the
		/// working array in the same way as the descriptor references.
		/// </summary>
		[XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
		[XmlElement(Type = typeof(DownloadableContentPrerequisite), ElementName = "DownloadableContentPrerequisite")]
		[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
		[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
		public Prerequisite[] XmlSerializableSimulationPathPrerequisites
		{
			get
			{
				return xmlSerializablePrerequisites;
			}
			set
			{
				xmlSerializablePrerequisites = value;
				if (xmlSerializablePrerequisites != null)
				{
					prerequisites = new Prerequisite[xmlSerializablePrerequisites.Length];
					Array.Copy(xmlSerializablePrerequisites, prerequisites, xmlSerializablePrerequisites.Length);
				}
				else
				{
					prerequisites = new Prerequisite[0];
				}
			}
		}

		[XmlAttribute("Name")]
		public string XmlSerializableName
		{
			get
			{
				// The getter joins with ';' while the setter splits on Cyrotor.String.Separators,
				// so a round trip keeps the list only if ';' is one of those separators.
				return StaticString.Join(";", SlotTypes);
			}
			set
			{
				// Each piece becomes one slot type, in order; empty pieces are kept because Split
				// is called without options.
				string[] slotTypeNames = value.Split(Cyrotor.String.Separators);
				SlotTypes = new StaticString[slotTypeNames.Length];
				if (slotTypeNames.Length > 0)
				{
					for (int i = 0; i < slotTypeNames.Length; i++)
					{
						SlotTypes[i] = slotTypeNames[i];
					}
				}
			}
		}

		/// <summary>
		/// Appends the parent's prerequisites and descriptor references after this slot's own, so
		/// this slot's entries come first and nothing is deduplicated; own prerequisites [P1] and
		/// parent [P2, P3] give [P1, P2, P3].
		/// </summary>
		public void MergeSlot(Slot parentSlot)
		{
			if (parentSlot.Prerequisites != null && parentSlot.Prerequisites.Length > 0)
			{
				Diagnostics.Assert(prerequisites != null);
				// A null working array counts as empty, so the resize still works if the assert
				// does not stop execution.
				int previousPrerequisitesLength = (prerequisites == null) ? 0 : prerequisites.Length;
				Array.Resize(ref prerequisites, previousPrerequisitesLength + parentSlot.Prerequisites.Length);
				Array.Copy(parentSlot.Prerequisites, 0, prerequisites, previousPrerequisitesLength, parentSlot.Prerequisites.Length);
			}
			if (parentSlot.SimulationDescriptorReferences != null && parentSlot.SimulationDescriptorReferences.Length > 0)
			{
				Diagnostics.Assert(simulationDescriptorReferences != null);
				int previousReferencesLength = (simulationDescriptorReferences == null) ? 0 : simulationDescriptorReferences.Length;
				Array.Resize(ref simulationDescriptorReferences, previousReferencesLength + parentSlot.SimulationDescriptorReferences.Length);
				Array.Copy(parentSlot.SimulationDescriptorReferences, 0, simulationDescriptorReferences, previousReferencesLength, parentSlot.SimulationDescriptorReferences.Length);
			}
		}
	}

	public static StaticString ReadOnlyCategory = "ItemDefinition";

	/// <summary>
	/// Cache for Slots; it stays null until the first read, then holds this definition's own slots
	/// together with the inherited ones.
	/// </summary>
	private Slot[] slots;

	private UnitAbilityReference[] unitAbilityReferences;

	[XmlIgnore]
	public UnitAbilityReference[] AbilityReferences => GetInheritPropertyValues(ref unitAbilityReferences, "XmlSerializableAbilityReferences", "AbilityReferences", typeof(ItemDefinition));

	[XmlAttribute]
	public string AudioID { get; set; }

	[XmlIgnore]
	public StaticString BaseName { get; set; }

	[XmlAttribute]
	public bool Hidden { get; set; }

	[XmlIgnore]
	public Slot[] Slots => GetInheritSlots(ref slots);

	[XmlAttribute("BaseName")]
	public string XmlSerializableBaseName
	{
		get
		{
			return BaseName;
		}
		set
		{
			BaseName = value;
		}
	}

	[XmlElement(Type = typeof(UnitAbilityReference), ElementName = "UnitAbilityReference")]
	public UnitAbilityReference[] XmlSerializableAbilityReferences { get; set; }

	[XmlElement(Type = typeof(Slot), ElementName = "Slot")]
	public Slot[] XmlSerializableSlots { get; set; }

	public ItemDefinition()
	{
		TooltipClass = ReadOnlyCategory;
		Category = ReadOnlyCategory;
		DefaultClass = "ClassUnit";
	}

	/// <summary>
	/// A negative level matches any level; otherwise both name and level must match. An ability at
	/// level 2 matches a level of -1 or 2 but not 1.
	/// </summary>
	public bool CheckUnitAbility(StaticString unitAbilityName, int level = -1)
	{
		if (AbilityReferences == null)
		{
			return false;
		}
		for (int i = 0; i < AbilityReferences.Length; i++)
		{
			if (AbilityReferences[i].Name == unitAbilityName && (level < 0 || level == AbilityReferences[i].Level))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the parameters of the first reference with that name, whatever its level, or null
	/// when no reference matches.
	/// </summary>
	public StaticString[] GetUnitAbilityParameters(StaticString unitAbilityName)
	{
		if (AbilityReferences != null)
		{
			for (int i = 0; i < AbilityReferences.Length; i++)
			{
				if (AbilityReferences[i].Name == unitAbilityName)
				{
					return AbilityReferences[i].Parameters;
				}
			}
		}
		return null;
	}

	public UnitAbilityReference[] GetAbilities()
	{
		if (AbilityReferences == null)
		{
			return null;
		}
		return AbilityReferences;
	}

	/// <summary>
	/// Builds the list once: this definition's own XML slots first, then each parent's slots in the
	/// order the parents are listed. The result is stored through the ref, so later changes to
	/// XmlSerializableSlots or to the parents have no effect.
	/// </summary>
	private Slot[] GetInheritSlots(ref Slot[] cachedSlots)
	{
		if (cachedSlots != null)
		{
			return cachedSlots;
		}
		List<Slot> inheritedSlots = new List<Slot>();
		if (XmlSerializableSlots != null)
		{
			inheritedSlots.AddRange(XmlSerializableSlots);
		}
		if (ConstructibleElementReferencesToInheritFrom != null)
		{
			IDatabase<ItemDefinition> database = Databases.GetDatabase<ItemDefinition>(false);
			Diagnostics.Assert(database != null);
			for (int i = 0; i < ConstructibleElementReferencesToInheritFrom.Length; i++)
			{
				XmlNamedReference xmlNamedReference = ConstructibleElementReferencesToInheritFrom[i];
				// A missing parent is logged and skipped, and the remaining parents are still
				// merged.
				if (!database.TryGetValue(xmlNamedReference, out var parentDefinition))
				{
					Diagnostics.LogWarning("Can't found the item definition to inherit from ({0}) for the item definition {1}.", xmlNamedReference, Name);
					continue;
				}
				// Only a direct two-way cycle is detected. It is logged and that parent is skipped,
				// so reading parentDefinition.Slots below does not recurse back into this definition.
				if (parentDefinition.ConstructibleElementReferencesToInheritFrom != null && Array.Find(parentDefinition.ConstructibleElementReferencesToInheritFrom, (XmlNamedReference reference) => reference.Name == Name) != null)
				{
					Diagnostics.LogError("You have a cyclic inheritance with constructible elements {0} and {1}.", Name, parentDefinition.Name);
					continue;
				}
				// Reading the parent's Slots builds and caches the parent's own inherited slots
				// first, so grandparents are included through this recursion.
				Slot[] slots = parentDefinition.Slots;
				if (slots == null)
				{
					continue;
				}
				foreach (Slot parentSlot in slots)
				{
					// Slots match on SlotType, which is the first type only. Own slot "Head" with
					// parent slots "Head" and "Hand" gives a merged "Head" plus an added "Hand";
					// if two own slots share a type, only the first is merged into.
					int existingIndex = inheritedSlots.FindIndex((Slot slot) => slot.SlotType == parentSlot.SlotType);
					if (existingIndex >= 0)
					{
						Slot mergedSlot = inheritedSlots[existingIndex];
						mergedSlot.MergeSlot(parentSlot);
						// Slot is a struct, so the merged copy has to be written back into the
						// list.
						inheritedSlots[existingIndex] = mergedSlot;
					}
					else
					{
						inheritedSlots.Add(parentSlot);
					}
				}
			}
		}
		// With no slots an empty array is cached, not null, so the build still runs only once.
		cachedSlots = inheritedSlots.ToArray();
		return cachedSlots;
	}
}
