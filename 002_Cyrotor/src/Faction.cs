/*
 * Describes a playable faction loaded from XML or from a comma-joined string: a name, an affinity,
 * an affinity mapping and a list of trait references. Marker traits flag factions as custom,
 * random or still to be randomized. Clone turns a to-be-randomized faction into a copy of a random
 * eligible one. EnumerableTraits is the shared entry point for the full trait set: it resolves the
 * affinity, the mapping, the faction's own traits and their nested sub-traits. Validation, season
 * filtering and option-constraint checks all build on EnumerableTraits.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using UnityEngine;

#endregion

public class Faction : IDisposable, IDatatableElement, ICloneable, IDescriptorEffectProvider
{
    /// <summary>
    /// Trait names used as markers inside TraitReferences: custom-built, randomly picked, and still
    /// waiting to be replaced by a random faction in Clone.
    /// </summary>
    public static Cyrotor.StaticString CustomFaction = (Cyrotor.StaticString) "TraitCustomFaction";

    public static Cyrotor.StaticString RandomFaction = (Cyrotor.StaticString) "TraitRandomFaction";

    public static Cyrotor.StaticString RandomizeFaction = (Cyrotor.StaticString) "TraitRandomizeFaction";

    [XmlIgnore]
    private FactionTrait[] traits;

    [XmlIgnore]
    private string localizedDescription = string.Empty;

    [XmlIgnore]
    private string localizedName = string.Empty;

    /// <summary>
    /// Defaults describe a stock faction. Decode overrides them for factions rebuilt from strings.
    /// </summary>
    public Faction()
    {
        this.IsEditable = false;
        this.IsHidden = false;
        this.IsStandard = true;
    }

    void IDisposable.Dispose()
    {
    }

    [XmlElement("Affinity", typeof (XmlNamedReference))]
    [XmlElement("FactionAffinity", typeof (XmlNamedReference))]
    [XmlChoiceIdentifier("AffinityElementName")]
    public XmlNamedReference Affinity { get; set; }

    [XmlElement("AffinityMapping", typeof (XmlNamedReference))]
    [XmlElement("FactionAffinityMapping", typeof (XmlNamedReference))]
    [XmlChoiceIdentifier("AffinityMappingElementName")]
    public XmlNamedReference AffinityMapping { get; set; }

    /// <summary>
    /// The element each of the two references above was read from (.NET's XmlSerializer needs to be
    /// told which of the two names of one type was used); written back under the same name.
    /// </summary>
    [XmlIgnore]
    public XmlElementName AffinityElementName = XmlElementName.Affinity;

    [XmlIgnore]
    public XmlElementName AffinityMappingElementName = XmlElementName.AffinityMapping;

    [XmlAttribute("Author")]
    public string Author { get; set; }

    public Cyrotor.StaticString DefaultClass
    {
        get { return (Cyrotor.StaticString) "ClassEmpire"; }
    }

    [XmlIgnore]
    public string FileName { get; set; }

    [XmlIgnore]
    public bool IsCustom
    {
        get
        {
            if (this.TraitReferences == null)
            {
                return false;
            }
            // Returns false when TraitReferences is null.
            return Array.Exists(
                this.TraitReferences, element => (Cyrotor.StaticString) element == Faction.CustomFaction);
        }
        set
        {
            // Adding puts in one CustomFaction reference only when none exists, while removing
            // strips every copy. Both branches assign a new array instead of editing the old one,
            // so copies made by MemberwiseClone that share the array are left untouched.
            bool hasReference = this.TraitReferences != null && this.TraitReferences.Any(iterator => iterator.Name == Faction.CustomFaction);
            if (value && !hasReference)
            {
                var newReferences = new List<XmlNamedReference>();
                if (this.TraitReferences != null)
                {
                    newReferences.AddRange(this.TraitReferences);
                }
                var reference = new XmlNamedReference(Faction.CustomFaction);
                newReferences.Add(reference);
                this.TraitReferences = newReferences.ToArray();
            }
            else if (hasReference && !value)
            {
                var newReferences = new List<XmlNamedReference>();
                newReferences.AddRange(this.TraitReferences);
                newReferences.RemoveAll(trait => trait.Name == Faction.CustomFaction);
                this.TraitReferences = newReferences.ToArray();
            }
        }
    }

    [XmlIgnore]
    public bool IsEditable { get; set; }

    [XmlAttribute("Hidden")]
    public bool IsHidden { get; set; }

    [XmlIgnore]
    public bool IsRandom
    {
        get
        {
            if (this.TraitReferences == null)
            {
                return false;
            }
            // True for both markers, so a faction still waiting for randomization also counts as
            // random.
            return Array.Exists(
                this.TraitReferences, element => element.Name == Faction.RandomFaction || (Cyrotor.StaticString) element == Faction.RandomizeFaction);
        }
        internal set
        {
            // With no references yet, the marker becomes the only trait. Otherwise it is appended
            // once into a fresh array, which keeps the array shared with the clone source
            // unchanged.
            if (this.TraitReferences == null)
            {
                var reference = new XmlNamedReference(Faction.RandomFaction);
                this.TraitReferences = new XmlNamedReference[]
                                           {
                                               reference
                                           };
                return;
            }
            bool hasReference = this.TraitReferences.Any(iterator => iterator.Name == Faction.RandomFaction);
            if (!hasReference)
            {
                var newReferences = new List<XmlNamedReference>();
                newReferences.AddRange(this.TraitReferences);
                var reference = new XmlNamedReference(Faction.RandomFaction);
                newReferences.Add(reference);
                this.TraitReferences = newReferences.ToArray();
            }
        }
    }

    [XmlAttribute("Standard")]
    public bool IsStandard { get; set; }

    [XmlElement]
    public string LocalizedDescription
    {
        get
        {
            // Loaded lazily from the GUI element named like the faction and cached once non-empty.
            // A value read from XML or set directly is never overwritten. If the localization
            // service is missing, the field stays empty and the lookup runs again on the next
            // read.
            if (string.IsNullOrEmpty(this.localizedDescription) && !Cyrotor.StaticString.IsNullOrEmpty(this.Name))
            {
                IDatabase<GuiElement> database = Databases.GetDatabase<GuiElement>(false);
                if (database != null)
                {
                    GuiElement element = null;
                    if (database.TryGetValue(this.Name, out element))
                    {
                        this.localizedDescription = string.Empty;
                        ILocalizationService localizationService = Services.GetService<ILocalizationService>();
                        if (localizationService != null)
                        {
                            this.localizedDescription = localizationService.Localize(element.Description, string.Empty);
                        }
                    }
                }
            }
            return this.localizedDescription;
        }
        set { this.localizedDescription = value; }
    }

    [XmlElement]
    public string LocalizedName
    {
        get
        {
            // Same lazy lookup as LocalizedDescription, but the title is localized through
            // AgeLocalizer instead of the service.
            if (string.IsNullOrEmpty(this.localizedName))
            {
                IDatabase<GuiElement> database = Databases.GetDatabase<GuiElement>(false);
                if (database != null)
                {
                    GuiElement element = null;
                    if (database.TryGetValue(this.Name, out element))
                    {
                        this.localizedName = AgeLocalizer.Instance.LocalizeString(element.Title);
                    }
                }
            }
            return this.localizedName;
        }
        set { this.localizedName = value; }
    }

    [XmlIgnore]
    public Cyrotor.StaticString Name { get; set; }

    [XmlAttribute]
    public short Priority { get; set; }

    [XmlElement("Trait", typeof (XmlNamedReference))]
    public XmlNamedReference[] TraitReferences { get; set; }

    /// <summary>
    /// Resolves TraitReferences into trait instances through the helper, which is handed the
    /// private traits field by reference.
    /// </summary>
    [XmlIgnore]
    public FactionTrait[] Traits { get { return XmlNamedReference.GetInstancesFromXmlReferences(this.TraitReferences, ref this.traits); } }

    [XmlAttribute("Name")]
    public string XmlSerializableName
    {
        // Exposes the StaticString name as a plain string so XmlSerializer can read and write it
        // as the Name attribute.
        get { return this.Name; }
        set { this.Name = value; }
    }

    [XmlIgnore]
    internal bool HasToBeRandomized
    {
        get
        {
            if (this.TraitReferences == null)
            {
                return false;
            }
            // Only the RandomizeFaction marker triggers replacement in Clone. RandomFaction just
            // records that the replacement already happened.
            return
                Array.Exists(this.TraitReferences, iterator => iterator.Name == Faction.RandomizeFaction);
        }
    }

    public static Faction Decode(string value)
    {
        // An empty string is rejected with the same exception as null.
        if (string.IsNullOrEmpty(value))
        {
            throw new ArgumentNullException("value");
        }
        // Fields are read in the order Encode writes them: name, localized name, affinity,
        // mapping, then one trait per remaining part. Fewer than four parts makes the indexing
        // throw, which the catch turns into a null result, as it does for any other failure.
        try
        {
            var faction = new Faction();
            faction.IsEditable = false;
            // A decoded faction is hidden and non-standard, so Clone never picks it as a random
            // replacement.
            faction.IsHidden = true;
            faction.IsStandard = false;
            string[] values = value.Split(Cyrotor.String.Separators);
            faction.Name = values[0];
            faction.LocalizedName = values[1];
            if (!string.IsNullOrEmpty(values[2]))
            {
                faction.Affinity = new XmlNamedReference(values[2]);
            }
            if (!string.IsNullOrEmpty(values[3]))
            {
                faction.AffinityMapping = new XmlNamedReference(values[3]);
            }
            List<XmlNamedReference> traitReferences = new List<XmlNamedReference>();
            for (int index = 4; index < values.Length; index++)
            {
                traitReferences.Add(new XmlNamedReference(values[index]));
            }
            faction.TraitReferences = traitReferences.ToArray();
            return faction;
        }
        catch
        {
            return null;
        }
    }

    public static string Encode(Faction faction)
    {
        var traitNames = new List<string>();
        traitNames.Add(faction.Name);
        traitNames.Add(faction.LocalizedName);
        // A missing affinity or mapping still writes an empty slot, keeping the trait list at
        // position four and onward. For example, a faction with no affinity, no mapping and one
        // trait T encodes as "name,localized,,,T".
        if(faction.Affinity != null && !Cyrotor.StaticString.IsNullOrEmpty(faction.Affinity.Name))
        {
            traitNames.Add(faction.Affinity.Name);
        }
        else
        {
            traitNames.Add(string.Empty);
        }
        if (faction.AffinityMapping != null && !Cyrotor.StaticString.IsNullOrEmpty(faction.AffinityMapping.Name))
        {
            traitNames.Add(faction.AffinityMapping.Name);
        }
        else
        {
            traitNames.Add(string.Empty);
        }
        if (faction.TraitReferences != null)
        {
            traitNames.AddRange(faction.TraitReferences.Select(iterator => (string)iterator.Name));
        }
        return string.Join(",", traitNames.ToArray());
    }

    public static IEnumerable<FactionTrait> EnumerableTraits(Faction faction)
    {
        if (faction == null)
        {
            throw new ArgumentNullException("faction");
        }
        // Affinity and mapping are resolved from their databases without a DLC check. Own traits
        // are kept only if their DLC prerequisite passes, and null entries are skipped.
        var traits = new List<FactionTrait>();
        if (faction.Affinity != null)
        {
            var database = Databases.GetDatabase<FactionAffinity>(true);
            FactionAffinity trait = null;
            if (database.TryGetValue(faction.Affinity, out trait))
            {
                traits.Add(trait);
            }
        }
        if (faction.AffinityMapping != null)
        {
            var database = Databases.GetDatabase<FactionTrait>(true);
            FactionTrait trait = null;
            if (database.TryGetValue(faction.AffinityMapping, out trait))
            {
                traits.Add(trait);
            }
        }
        FactionTrait[] traitCollection = faction.Traits;
        if (traitCollection != null)
        {
            for (int index = 0; index < traitCollection.Length; index++)
            {
                FactionTrait trait = traitCollection[index];
                if (trait == null)
                {
                    continue;
                }
                if(trait.CheckDLCPrerequisite())
                {
                    traits.Add(trait);
                }
            }
        }
        traits = traits.Distinct().ToList();
        // Expands sub-traits level by level. Each pass scans only the entries appended by the
        // previous pass, starting at currentSubTraitListIndex, and appends only sub-traits not yet
        // in the list. A pass that finds nothing new leaves the index at the end of the list, so
        // the next pass yields an empty subTraits and the loop stops. Cycles between traits also
        // end this way.
        int currentSubTraitListIndex = 0;
        var subTraits = new List<FactionTrait>();
        do
        {
            subTraits.Clear();
            for (; currentSubTraitListIndex < traits.Count; currentSubTraitListIndex++)
            {
                FactionTrait trait = traits[currentSubTraitListIndex];
                if (trait == null)
                {
                    continue;
                }
                if (trait.SubTraitReferences != null && 0 < trait.SubTraitReferences.Length)
                {
                    for (int subTraitIndex = 0; subTraitIndex < trait.SubTraits.Length; subTraitIndex++)
                    {
                        // Sub-traits are subject to the same DLC prerequisite check as own traits.
                        if (trait.SubTraits[subTraitIndex].CheckDLCPrerequisite())
                        {
                            subTraits.Add(trait.SubTraits[subTraitIndex]);
                        }
                    }
                }
            }
            subTraits = subTraits.Distinct().ToList();
            traits.AddRange(subTraits.Except(traits));
        } while (subTraits.Count > 0);
        return traits;
    }

    public static bool IsOptionDefinitionConstrained(Faction faction, Session session)
    {
        // A faction without any own traits is never constrained, even if its affinity or mapping
        // carries constraints.
        if (faction.Traits == null || faction.Traits.Length == 0)
        {
            return false;
        }
        foreach (FactionTrait trait in Faction.EnumerableTraits(faction))
        {
            if (trait.OptionDefinitionConstraints == null || trait.OptionDefinitionConstraints.Length == 0)
            {
                continue;
            }
            foreach(OptionDefinitionConstraint constraint in trait.OptionDefinitionConstraints.Where(iterator => iterator.Type == OptionDefinitionConstraintType.Conditional))
            {
                string optionName = constraint.OptionName;
                if (string.IsNullOrEmpty(optionName))
                {
                    continue;
                }
                // Only conditional constraints count. The faction is constrained as soon as the
                // lobby value of a named option is not among the constraint's key names. For
                // example, keys {A, B} with a lobby value of C returns true.
                string sessionValue = session.GetLobbyData<string>(optionName, null);
                if (!constraint.Keys.Select(key => (string)key.Name).Contains(sessionValue))
                {
                    return true;
                }
            }
        }
        return false;
    }

    public static bool IsValidCustomFaction(Faction customFaction, out int remainingPoints)
    {
        // Set before the null check so the out parameter is assigned on every return path,
        // including early failures.
        remainingPoints = 0;
        if (customFaction == null)
        {
            throw new ArgumentNullException("customFaction");
        }
        // Checks run in order: custom marker, affinity present and known, mapping present and
        // known, and every own trait marked custom. The first failure returns false with zero
        // points.
        if (!customFaction.IsCustom)
        {
            return false;
        }
        if (string.IsNullOrEmpty(customFaction.Affinity))
        {
            return false;
        }
        var affinityDatabase = Databases.GetDatabase<FactionAffinity>(true);
        FactionAffinity affinity = null;
        if (affinityDatabase.TryGetValue(customFaction.Affinity, out affinity) == false)
        {
            return false;
        }
        if (string.IsNullOrEmpty(customFaction.AffinityMapping))
        {
            return false;
        }
        var traitDatabase = Databases.GetDatabase<FactionTrait>(true);
        FactionTrait mapping = null;
        if (traitDatabase.TryGetValue(customFaction.AffinityMapping, out mapping) == false)
        {
            return false;
        }
        if (customFaction.Traits != null)
        {
            for (int index = 0; index < customFaction.Traits.Length; index++)
            {
                if (customFaction.Traits[index].IsCustom == false)
                {
                    return false;
                }
            }
        }
        // The point balance is derived from the affinity's cost, minus the cost of every trait
        // EnumerableTraits returns. That includes the affinity and mapping themselves and all
        // sub-traits. The balance does not affect the return value.
        remainingPoints = affinity.Cost;
        remainingPoints += affinity.Cost;
        var factionTraits = Faction.EnumerableTraits(customFaction).ToList();
        foreach (var trait in factionTraits)
        {
            remainingPoints -= trait.Cost;
        }
        var faultyTraits = new List<FactionTrait>(factionTraits.Count);
        foreach (var trait in factionTraits)
        {
            if (string.IsNullOrEmpty(trait.Root) == false)
            {
                // Traits sharing a Root are different levels of one trait. Whenever two or more
                // share a root, the one not ranked first by descending Level makes the faction
                // invalid, so at most one level per root is allowed. The warning lists the names
                // from lowest to highest level.
                var traitsWithSameRoot = factionTraits.Where(iterator => iterator.Root == trait.Root);
                var orderedTraitsWithSameRoot = traitsWithSameRoot.OrderByDescending(selector => selector.Level).ToList();
                if (orderedTraitsWithSameRoot.Count > 1 && orderedTraitsWithSameRoot[0] != trait)
                {
                    faultyTraits.Add(trait);
                    var traitsWithSameRootNames = Enumerable.Reverse(orderedTraitsWithSameRoot).Select(selector => (string)selector.Name).ToArray();
                    Diagnostics.LogWarning(
                        "Custom faction contains multiple levels of the same trait: {0}; faction will be discarded.",
                        new object[]
                            {
                                string.Join(", ", traitsWithSameRootNames)
                            });
                    return false;
                }
            }
        }
        return true;
    }

    public static IEnumerable<FactionTrait> EnumerableSeasonTraits(Faction faction, Cyrotor.StaticString seasonType)
    {
        if (faction == null)
        {
            throw new ArgumentNullException("faction");
        }
        // Season traits are taken from the full expanded set, sub-traits included. Traits without
        // a SeasonType never match.
        if (Cyrotor.StaticString.IsNullOrEmpty(seasonType))
        {
            throw new ArgumentException("seasonType");
        }
        var seasonTraits = new List<FactionTrait>();
        foreach (var trait in EnumerableTraits(faction))
        {
            if (Cyrotor.StaticString.IsNullOrEmpty(trait.SeasonType) == false &&
                trait.SeasonType.Equals((string)seasonType))
            {
                seasonTraits.Add(trait);
            }
        }
        return seasonTraits;
    }

    public virtual object Clone()
    {
        // A to-be-randomized faction is never copied as is. It is replaced by a copy of a random
        // faction from the database that is standard, visible, not itself to be randomized and
        // allowed by DLC restrictions.
        if (this.HasToBeRandomized)
        {
            var downloadableContentService = Services.GetService<IDownloadableContentService>();
            var factionDatabase = Databases.GetDatabase<Faction>(false);
            if (factionDatabase != null)
            {
                var compatibleFactions = new List<Faction>();
                foreach (Faction faction in factionDatabase.GetValues())
                {
                    if (faction.IsStandard == false || faction.IsHidden || faction.HasToBeRandomized)
                    {
                        continue;
                    }
                    if (downloadableContentService != null)
                    {
                        bool value;
                        // A faction is excluded only when a restriction check succeeds and reports
                        // it as not allowed. If no check can be made, the faction stays eligible.
                        if (downloadableContentService.TryCheckAgainstRestrictions(
                            DownloadableContentRestrictionCategory.Faction, faction.Name, out value) && !value)
                        {
                            continue;
                        }
                        if (faction.Affinity != null &&
                            downloadableContentService.TryCheckAgainstRestrictions(
                                DownloadableContentRestrictionCategory.FactionAffinity, faction.Affinity, out value) &&
                            !value)
                        {
                            continue;
                        }
                    }
                    compatibleFactions.Add(faction);
                }
                if (compatibleFactions.Count > 0)
                {
                    // The max bound of Random.Range for integers is exclusive, so every index from
                    // 0 to Count-1 can be chosen. The picked faction never has the randomize
                    // marker, so its Clone takes the memberwise path below.
                    var clonedFaction = compatibleFactions[UnityEngine.Random.Range(0, compatibleFactions.Count)].Clone() as
                                        Faction;
                    Diagnostics.Assert(clonedFaction != null);
                    clonedFaction.IsRandom = true;
                    return clonedFaction;
                }
            }
            Diagnostics.LogError(
                "Failed to clone faction '{0}' because it had to be randomized but no other faction could be returned.",
                new object[]
                    {
                        this.Name,
                    });
            // Callers get null when no database is loaded or no faction qualifies.
            return null;
        }
        // Shallow copy: reference arrays are shared with the original until a setter replaces
        // them.
        return this.MemberwiseClone();
    }

    public virtual IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        // Yields descriptors lazily, in trait order, from the faction's own resolved traits only.
        // Affinity, mapping and sub-traits are not expanded here.
        Diagnostics.Assert(this.Traits != null);
        for (int index = 0; index < this.Traits.Length; index++)
        {
            FactionTrait trait = this.Traits[index];
            if (trait == null)
            {
                continue;
            }
            foreach (SimulationDescriptor descriptor in trait.GetDescriptors())
            {
                yield return descriptor;
            }
        }
    }

    /// <summary>
    /// Member names match the element names in the XmlElement attributes above, which is how
    /// XmlSerializer links each choice to its element.
    /// </summary>
    public enum XmlElementName
    {
        Affinity,
        FactionAffinity,
        AffinityMapping,
        FactionAffinityMapping
    }
}
