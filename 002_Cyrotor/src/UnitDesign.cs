/*
 * Models one buildable unit design. It joins a body definition looked up by reference, an
 * equipment set, and the design's own XML data into combined abilities, costs, prerequisites,
 * descriptors and display names. Most combined arrays are built on first read and cached in
 * private fields, so anything that changes their sources must clear the right cache: ResetCaches
 * clears costs and prerequisites, and Clone clears costs and abilities. The extension class tests
 * designs against tags and path tokens. UnitEquipmentSet holds the slots, merges a saved set into
 * a default layout, and reads and writes slots in binary. UnitProfile is a design that can carry
 * its own default equipment set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.IO;
using Cyrotor.Path;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Xml;
using UnityEngine;

/// <summary>
/// A design reads most of its derived data from its body definition, so many members return null or
/// base values when the body reference cannot be resolved.
/// </summary>
public class UnitDesign : DepartmentOfIndustry.ConstructibleElement, ICloneable, IUnitAbilityController, IAttributeFeatureProvider, IBattleActionProvider, IEquipmentProvider, IImageFeatureProvider, IPropertyEffectFeatureProvider, ITitleFeatureProvider
{
    /// <summary>
    /// Both constructors give every design this value as Category and TooltipClass. UnitProfile
    /// hides it with its own value.
    /// </summary>
    public static readonly string ReadOnlyCategory = "UnitDesign";
    public static readonly string ReadOnlyDefaultClass = "ClassUnit";
    public static readonly StaticString TagMigrationUnit = "MigrationUnit";
    public static readonly StaticString TagSeafaring = "Seafaring";

    /// <summary>
    /// Cached result of GetAbilities, where null means not built yet. Clone clears it, but
    /// ResetCaches does not.
    /// </summary>
    private UnitAbilityReference[] unitAbilities;
    /// <summary>
    /// Cached combined costs, used only while XmlSerializableCosts is empty. ResetCaches and Clone
    /// clear it.
    /// </summary>
    private IConstructionCost[] costs;
    /// <summary>
    /// Cache for ConstructionQueueDescriptors. Nothing in this class clears it, so a clone made by
    /// MemberwiseClone shares the same array.
    /// </summary>
    private SimulationDescriptor[] unitDesignConstructionQueueDescriptors;
    private UnitEquipmentSet equipmentSet;
    private Prerequisite[] prerequisites;
    /// <summary>
    /// Resolved from UnitBodyDefinitionReference on first read. Once set, a later change to the
    /// reference is not picked up.
    /// </summary>
    private UnitBodyDefinition unitBodyDefinition;
    /// <summary>
    /// When non-empty, this takes priority over every other source in LocalizedName.
    /// </summary>
    private string userDefinedName;

    /// <summary>
    /// Gives the first battle action reference of the body's battle parameters. It is null if the
    /// body, its parameters or the array is missing or empty.
    /// </summary>
    [XmlIgnore]
    XmlNamedReference IBattleActionProvider.BattleActionName
    {
        get
        {
            if (this.UnitBodyDefinition != null && this.UnitBodyDefinition.UnitBodyBattleParameters != null && this.UnitBodyDefinition.UnitBodyBattleParameters.BattleActionUserReferences != null && this.UnitBodyDefinition.UnitBodyBattleParameters.BattleActionUserReferences.Length > 0)
            {
                return this.UnitBodyDefinition.UnitBodyBattleParameters.BattleActionUserReferences[0];
            }
            return null;
        }
    }

    /// <summary>
    /// XmlSerializer needs a parameterless constructor. ModelRevision starts at 0, so Title shows
    /// no revision number.
    /// </summary>
    public UnitDesign()
    {
        Category = ReadOnlyCategory;
        DefaultClass = ReadOnlyDefaultClass;
        TooltipClass = ReadOnlyCategory;
        Hidden = false;
        ModelRevision = 0u;
    }

    public UnitDesign(StaticString name)
    {
        Name = name;
        Category = ReadOnlyCategory;
        DefaultClass = ReadOnlyDefaultClass;
        TooltipClass = ReadOnlyCategory;
        Hidden = false;
        ModelRevision = 0u;
    }

    ~UnitDesign()
    {
    }

    /// <summary>
    /// Builds the ability cache if needed, then matches by name. A negative level matches any
    /// level: with level 2, only an entry whose Level is 2 matches. Without a body it always
    /// returns false.
    /// </summary>
    public virtual bool CheckUnitAbility(StaticString unitAbilityName, int level = -1)
    {
        if (this.UnitBodyDefinition == null)
        {
            return false;
        }
        // GetAbilities returns null only when the body is missing, and that case has already
        // returned above.
        if (unitAbilities == null)
        {
            GetAbilities();
        }
        if (unitAbilities != null)
        {
            for (int index = 0; index < unitAbilities.Length; index++)
            {
                if (unitAbilities[index].Name == unitAbilityName)
                {
                    if (level < 0 || level == unitAbilities[index].Level)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the parameters of the first entry with the name, whatever its level. Item abilities
    /// are appended without merging, so later entries with the same name are never seen here.
    /// </summary>
    public StaticString[] GetUnitAbilityParameters(StaticString unitAbilityName)
    {
        if (this.UnitBodyDefinition == null)
        {
            return null;
        }
        if (unitAbilities == null)
        {
            GetAbilities();
        }
        if (unitAbilities != null)
        {
            for (int index = 0; index < unitAbilities.Length; index++)
            {
                if (unitAbilities[index].Name == unitAbilityName)
                {
                    return unitAbilities[index].Parameters;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Collects abilities from three sources in order: body abilities that pass the DLC check, then
    /// the rank's abilities and level bonuses, then the abilities of each equipped item. The result
    /// is cached until Clone clears it.
    /// </summary>
    public virtual UnitAbilityReference[] GetAbilities()
    {
        if (this.UnitBodyDefinition == null)
        {
            return null;
        }
        if (unitAbilities == null)
        {
            List<UnitAbilityReference> abilities = new List<UnitAbilityReference>();
            if (this.UnitBodyDefinition.UnitAbilities != null)
            {
                UnitAbilityReference[] bodyAbilities = this.UnitBodyDefinition.UnitAbilities;
                for (int index = 0; index < bodyAbilities.Length; index++)
                {
                    if (CompliesDlcPrerequisites(bodyAbilities[index]))
                    {
                        abilities.Add(bodyAbilities[index]);
                    }
                }
            }
            // The rank is found through the body's UnitRankReference, not the design's own
            // UnitRankReference property.
            IDatabase<UnitRank> unitRankDatabase = Databases.GetDatabase<UnitRank>(false);
            UnitRank unitRank = unitRankDatabase.GetValue((StaticString)this.UnitBodyDefinition.UnitRankReference);
            if (unitRank != null)
            {
                if (unitRank.UnitAbilities != null)
                {
                    abilities.AddRange(unitRank.UnitAbilities);
                }
                // The level stays 0, so only bonuses whose Level is 0 or below are applied. A
                // bonus with Level 1 is skipped.
                int level = 0;
                if (unitRank.UnitLevelBonuses != null)
                {
                    for (int index = 0; index < unitRank.UnitLevelBonuses.Length; index++)
                    {
                        if (unitRank.UnitLevelBonuses[index].Level <= level)
                        {
                            for (int abilityIndex = 0; abilityIndex < unitRank.UnitLevelBonuses[index].UnitAbilityReferences.Length; abilityIndex++)
                            {
                                // A bonus ability with a name already in the list replaces that
                                // entry only if its level is higher. An existing level 1 with a
                                // bonus level 2 becomes level 2, while an existing level 2 with a
                                // bonus level 1 stays level 2.
                                int existingIndex = abilities.FindIndex(match => match.Name == unitRank.UnitLevelBonuses[index].UnitAbilityReferences[abilityIndex].Name);
                                if (existingIndex >= 0)
                                {
                                    if (abilities[existingIndex].Level < unitRank.UnitLevelBonuses[index].UnitAbilityReferences[abilityIndex].Level)
                                    {
                                        abilities[existingIndex] = unitRank.UnitLevelBonuses[index].UnitAbilityReferences[abilityIndex];
                                    }
                                }
                                else
                                {
                                    abilities.Add(unitRank.UnitLevelBonuses[index].UnitAbilityReferences[abilityIndex]);
                                }
                            }
                        }
                    }
                }
            }
            // Each distinct slot item name adds its abilities once. The database key is the part
            // of the item name before the first ItemSeparators character.
            if (this.UnitEquipmentSet != null)
            {
                List<StaticString> processedItems = new List<StaticString>(this.UnitEquipmentSet.Slots.Length);
                IDatabase<ItemDefinition> itemDatabase = Databases.GetDatabase<ItemDefinition>(false);
                Diagnostics.Assert(itemDatabase != null);
                for (int index = 0; index < this.UnitEquipmentSet.Slots.Length; index++)
                {
                    UnitEquipmentSet.Slot slot = this.UnitEquipmentSet.Slots[index];
                    // Duplicates are checked on the full slot item name. A name is recorded only
                    // after an item with abilities is found, so an unknown item is looked up again
                    // for every slot that holds it.
                    if (processedItems.Contains(slot.ItemName))
                    {
                        continue;
                    }
                    StaticString itemName = slot.ItemName.ToString().Split(DepartmentOfDefense.ItemSeparators)[0];
                    ItemDefinition itemDefinition;
                    if (!itemDatabase.TryGetValue(itemName, out itemDefinition))
                    {
                        continue;
                    }
                    Diagnostics.Assert(itemDefinition != null);
                    if (itemDefinition.AbilityReferences == null)
                    {
                        continue;
                    }
                    abilities.AddRange(itemDefinition.AbilityReferences);
                    processedItems.Add(slot.ItemName);
                }
            }
            // The cached array is returned by reference, so every caller shares the same instance.
            unitAbilities = abilities.ToArray();
        }
        return unitAbilities;
    }

    /// <summary>
    /// Returns true when the ability is unknown or no DLC service exists. Otherwise the first
    /// DownloadableContentPrerequisite alone decides, checked with a null context, and other
    /// prerequisite types are not looked at.
    /// </summary>
    private bool CompliesDlcPrerequisites(UnitAbilityReference abilityReference)
    {
        IDatabase<UnitAbility> unitAbilityDatabase = Databases.GetDatabase<UnitAbility>(false);
        UnitAbility unitAbility = null;
        if (unitAbilityDatabase.TryGetValue(abilityReference.Name, out unitAbility))
        {
            IDownloadableContentService downloadableContentService = Services.GetService<IDownloadableContentService>();
            if (downloadableContentService != null)
            {
                foreach (Prerequisite prerequisite in unitAbility.Prerequisites)
                {
                    if (prerequisite is DownloadableContentPrerequisite)
                    {
                        DownloadableContentPrerequisite downloadableContentPrerequisite = prerequisite as DownloadableContentPrerequisite;
                        InterpreterContext context = null;
                        return downloadableContentPrerequisite.Check(context);
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Refreshes the wrapped simulation object before reading, so the value reflects current
    /// modifiers. It returns 0 when no Context is set.
    /// </summary>
    public float GetAttributeValue(StaticString attributeName)
    {
        if (Context == null)
        {
            return 0f;
        }
        Context.Refresh(true);
        return Context.GetPropertyValue(attributeName);
    }

    /// <summary>
    /// Designs report no delta; the result is always 0.
    /// </summary>
    public float GetAttributeDelta(StaticString attributeName)
    {
        return 0f;
    }

    public SimulationObject GetSimulationObject()
    {
        return (SimulationObject)Context;
    }

    /// <summary>
    /// A lazy iterator that gives the design's own descriptors first and then the body's. The body
    /// is read only when enumeration reaches the second loop.
    /// </summary>
    public override IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        for (int index = 0; index < Descriptors.Length; index++)
        {
            yield return Descriptors[index];
        }
        for (int index = 0; index < this.UnitBodyDefinition.Descriptors.Length; index++)
        {
            yield return this.UnitBodyDefinition.Descriptors[index];
        }
    }

    /// <summary>
    /// Sums every non-instant cost, with each one scaled by the modifier of the first converter
    /// from its resource to EmpireMoney. For example, 30 of a resource with modifier 2 plus 10 of a
    /// resource with no converter gives 70. It returns false only when the converter database, the
    /// design or its costs are missing.
    /// </summary>
    public static bool TryGetUnitPrice(UnitDesign unitDesign, out float unitPrice)
    {
        unitPrice = 0f;
        IDatabase<ResourceConverterDefinition> converterDatabase = Databases.GetDatabase<ResourceConverterDefinition>(false);
        if (converterDatabase == null)
        {
            return false;
        }
        if (unitDesign == null || unitDesign.Costs == null)
        {
            return false;
        }
        for (int index = 0; index < unitDesign.Costs.Length; index++)
        {
            if (unitDesign.Costs[index].Instant)
            {
                continue;
            }
            float costValue = unitDesign.Costs[index].GetValue();
            ResourceConverterDefinition converterDefinition;
            if (converterDatabase.TryGetValue(unitDesign.Costs[index].ResourceName, out converterDefinition))
            {
                for (int converterIndex = 0; converterIndex < converterDefinition.ToConverters.Length; converterIndex++)
                {
                    if (converterDefinition.ToConverters[converterIndex].To == DepartmentOfTheTreasury.Resources.EmpireMoney && converterDefinition.ToConverters[converterIndex].Modifier != null)
                    {
                        costValue *= converterDefinition.ToConverters[converterIndex].Modifier.Value;
                        break;
                    }
                }
            }
            unitPrice += costValue;
        }
        return true;
    }

    /// <summary>
    /// Makes a shallow copy and then separates the parts a clone must own: a zero barcode, its own
    /// equipment set and tags, and cleared cost and ability caches so they rebuild from the new
    /// equipment. The body definition, prerequisites and descriptor caches stay shared.
    /// </summary>
    public object Clone()
    {
        UnitDesign clone = (UnitDesign)MemberwiseClone();
        clone.Barcode = 0ul;
        // Slot is a struct, so UnitEquipmentSet.Clone copies the slots by value, and editing the
        // clone's slots leaves the original untouched.
        clone.equipmentSet = equipmentSet == null ? null : (UnitEquipmentSet)equipmentSet.Clone();
        clone.costs = null;
        clone.unitAbilities = null;
        // A fresh Tags instance filled from the original, so later tag changes on either design
        // stay separate.
        clone.Tags = new Tags();
        clone.Tags.AddTag(Tags);
        return clone;
    }

    /// <summary>
    /// Only costs and prerequisites are rebuilt on next read. Abilities, construction queue
    /// descriptors, the body definition and the equipment set stay cached.
    /// </summary>
    public void ResetCaches()
    {
        costs = null;
        prerequisites = null;
    }

    /// <summary>
    /// Format is Name#Model.Revision; for example, name N with Model 3 and revision 1 gives
    /// "N#3.1".
    /// </summary>
    public override string ToString()
    {
        return string.Format("{0}#{1}.{2}", Name, Model, ModelRevision);
    }

    /// <summary>
    /// Finds the GUI element by body reference and takes its icon for the given size. It returns
    /// true whenever the element exists, whatever texture the lookup gives back.
    /// </summary>
    public bool TryGetTextureFromIcon(StaticString size, out Texture2D texture)
    {
        Cyrotor.Unity.Gui.IGuiService guiService = Services.GetService<IGuiService>();
        GuiElement guiElement;
        if (guiService.GuiPanelHelper.TryGetGuiElement((StaticString)UnitBodyDefinitionReference, out guiElement))
        {
            texture = AgeManager.Instance.FindDynamicTexture(guiElement.Icons[size], false);
            return true;
        }
        texture = null;
        return false;
    }

    [XmlAttribute]
    public ulong Barcode { get; set; }

    /// <summary>
    /// Adds the body's modifier to the base one; for example, 0.5 plus 0.25 gives 0.75. The setter
    /// ignores its value, so the result is always derived.
    /// </summary>
    public override float BuyoutCostModifier
    {
        get
        {
            UnitBodyDefinition bodyDefinition = this.UnitBodyDefinition;
            if (bodyDefinition != null)
            {
                return base.BuyoutCostModifier + bodyDefinition.BuyoutCostModifier;
            }
            return base.BuyoutCostModifier;
        }
        set
        {
        }
    }

    /// <summary>
    /// Explicit XML costs win as they are. Otherwise the combined list is built once, in order:
    /// base costs, body costs, then the costs of each distinct equipped item.
    /// </summary>
    [XmlIgnore]
    public override IConstructionCost[] Costs
    {
        get
        {
            if (XmlSerializableCosts == null || XmlSerializableCosts.Length == 0)
            {
                if (costs == null)
                {
                    List<IConstructionCost> constructionCosts = new List<IConstructionCost>();
                    AddCosts(base.Costs, ref constructionCosts);
                    if (this.UnitBodyDefinition != null)
                    {
                        AddCosts(this.UnitBodyDefinition.Costs, ref constructionCosts);
                    }
                    if (this.UnitEquipmentSet != null && this.UnitEquipmentSet.Slots != null)
                    {
                        List<StaticString> processedItems = new List<StaticString>(this.UnitEquipmentSet.Slots.Length);
                        IDatabase<ItemDefinition> itemDatabase = Databases.GetDatabase<ItemDefinition>(false);
                        Diagnostics.Assert(itemDatabase != null);
                        for (int index = 0; index < this.UnitEquipmentSet.Slots.Length; index++)
                        {
                            UnitEquipmentSet.Slot slot = this.UnitEquipmentSet.Slots[index];
                            // As in GetAbilities, each full slot item name counts once. It is
                            // recorded only when the item has costs, so a second slot with the
                            // same item adds nothing.
                            if (processedItems.Contains(slot.ItemName))
                            {
                                continue;
                            }
                            ItemDefinition itemDefinition;
                            StaticString itemName = slot.ItemName.ToString().Split(DepartmentOfDefense.ItemSeparators)[0];
                            if (!itemDatabase.TryGetValue(itemName, out itemDefinition))
                            {
                                continue;
                            }
                            Diagnostics.Assert(itemDefinition != null);
                            if (itemDefinition.Costs == null)
                            {
                                continue;
                            }
                            processedItems.Add(slot.ItemName);
                            AddCosts(itemDefinition.Costs, ref constructionCosts);
                        }
                    }
                    costs = constructionCosts.ToArray();
                }
                return costs;
            }
            return base.Costs;
        }
    }

    /// <summary>
    /// Rebuilt on every read rather than cached: the base reductions followed by the body's.
    /// </summary>
    public override CostReductionReference[] CostReductionReferences
    {
        get
        {
            List<CostReductionReference> costReductionReferences = new List<CostReductionReference>();
            costReductionReferences.AddRange(base.CostReductionReferences);
            costReductionReferences.AddRange(this.UnitBodyDefinition.CostReductionReferences);
            return costReductionReferences.ToArray();
        }
    }

    /// <summary>
    /// Reads the backing field rather than the UnitBodyDefinition property, so it gives null until
    /// that property has been read once and resolved.
    /// </summary>
    [XmlIgnore]
    public virtual UnitEquipmentSet DefaultUnitEquipmentSet
    {
        get
        {
            if (unitBodyDefinition != null)
            {
                return unitBodyDefinition.UnitEquipmentSet;
            }
            return null;
        }
    }

    /// <summary>
    /// Built on first read from the base descriptors and then the body's, skipping any null source.
    /// It is then kept for the life of the object.
    /// </summary>
    [XmlIgnore]
    public override SimulationDescriptor[] ConstructionQueueDescriptors
    {
        get
        {
            if (unitDesignConstructionQueueDescriptors == null)
            {
                List<SimulationDescriptor> descriptors = new List<SimulationDescriptor>();
                SimulationDescriptor[] sourceDescriptors = base.ConstructionQueueDescriptors;
                if (sourceDescriptors != null)
                {
                    descriptors.AddRange(sourceDescriptors);
                }
                if (this.UnitBodyDefinition != null)
                {
                    sourceDescriptors = this.UnitBodyDefinition.ConstructionQueueDescriptors;
                    if (sourceDescriptors != null)
                    {
                        descriptors.AddRange(sourceDescriptors);
                    }
                }
                unitDesignConstructionQueueDescriptors = descriptors.ToArray();
            }
            return unitDesignConstructionQueueDescriptors;
        }
    }

    [XmlAttribute]
    public bool Hidden { get; set; }

    [XmlElement(ElementName = "LocalizationKey")]
    public string LocalizationKey { get; set; }

    /// <summary>
    /// Tries the sources in order: the user-defined name, the localized LocalizationKey, the
    /// localized title of the body's GUI element, and finally the raw Name.
    /// </summary>
    [XmlIgnore]
    public string LocalizedName
    {
        get
        {
            if (!string.IsNullOrEmpty(userDefinedName))
            {
                return userDefinedName;
            }
            if (!string.IsNullOrEmpty(LocalizationKey))
            {
                return AgeLocalizer.Instance.LocalizeString(LocalizationKey);
            }
            if (this.UnitBodyDefinition != null)
            {
                Cyrotor.Unity.Gui.IGuiService guiService = Services.GetService<IGuiService>();
                IGuiPanelHelper guiPanelHelper = guiService.GuiPanelHelper;
                Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");
                GuiElement guiElement;
                if (guiPanelHelper.TryGetGuiElement(this.UnitBodyDefinition.Name, out guiElement))
                {
                    return AgeLocalizer.Instance.LocalizeString(guiElement.Title);
                }
            }
            return (string)Name;
        }
    }

    [XmlAttribute]
    public uint Model { get; set; }

    [XmlAttribute]
    public uint ModelRevision { get; set; }

    /// <summary>
    /// Same format as ToString, given as a StaticString.
    /// </summary>
    public StaticString FullName
    {
        get
        {
            return string.Format("{0}#{1}.{2}", Name, Model, ModelRevision);
        }
    }

    /// <summary>
    /// Built once from the base prerequisites plus the body's UnitDesignPrerequisites, and rebuilt
    /// only after ResetCaches.
    /// </summary>
    public override Prerequisite[] Prerequisites
    {
        get
        {
            if (prerequisites == null)
            {
                List<Prerequisite> prerequisiteList = new List<Prerequisite>();
                if (base.Prerequisites != null)
                {
                    prerequisiteList.AddRange(base.Prerequisites);
                }
                if (this.UnitBodyDefinition != null && this.UnitBodyDefinition.UnitDesignPrerequisites != null && this.UnitBodyDefinition.UnitDesignPrerequisites.Length > 0)
                {
                    prerequisiteList.AddRange(this.UnitBodyDefinition.UnitDesignPrerequisites);
                }
                prerequisites = prerequisiteList.ToArray();
            }
            return prerequisites;
        }
    }

    /// <summary>
    /// The body's subcategory wins whenever a body resolves. A value stored through the setter
    /// shows only when there is no body.
    /// </summary>
    [XmlIgnore]
    public override StaticString SubCategory
    {
        get
        {
            if (this.UnitBodyDefinition != null)
            {
                return this.UnitBodyDefinition.SubCategory;
            }
            return base.SubCategory;
        }
        protected set
        {
            base.SubCategory = value;
        }
    }

    /// <summary>
    /// The number shown is the revision plus one. Revision 0 shows the bare name, and revision 1
    /// shows the name followed by " 2".
    /// </summary>
    public string Title
    {
        get
        {
            if (ModelRevision > 0u)
            {
                return LocalizedName + " " + (ModelRevision + 1u).ToString();
            }
            return LocalizedName;
        }
    }

    /// <summary>
    /// Resolves lazily from the unit body database. A null reference is logged as an error but
    /// still looked up. A failed lookup is not cached, so each later read queries the database and
    /// logs the warning again.
    /// </summary>
    [XmlIgnore]
    public UnitBodyDefinition UnitBodyDefinition
    {
        get
        {
            if (unitBodyDefinition == null)
            {
                if (UnitBodyDefinitionReference == null)
                {
                    Diagnostics.LogError("UnitBodyDefinition is null for unitdesign {0}.", new object[] { Name });
                }
                IDatabase<UnitBodyDefinition> unitBodyDefinitionDatabase = Databases.GetDatabase<UnitBodyDefinition>(false);
                unitBodyDefinition = unitBodyDefinitionDatabase.GetValue((StaticString)UnitBodyDefinitionReference);
                if (unitBodyDefinition == null)
                {
                    Diagnostics.LogWarning("Cannot find body definition ('{0}') in database.", new object[] { UnitBodyDefinitionReference });
                }
            }
            return unitBodyDefinition;
        }
    }

    [XmlElement(Type = typeof(XmlNamedReference), ElementName = "UnitBodyDefinitionReference")]
    public XmlNamedReference UnitBodyDefinitionReference { get; set; }

    /// <summary>
    /// Built once from four cases. A saved set is laid onto the default layout with PseudoClone, or
    /// copied when there is no default. With no saved set, the default is copied. With neither, an
    /// empty set with zero slots is made, so this path never returns null.
    /// </summary>
    [XmlIgnore]
    public UnitEquipmentSet UnitEquipmentSet
    {
        get
        {
            if (equipmentSet == null)
            {
                if (XmlSerializableUnitEquipmentSet != null && XmlSerializableUnitEquipmentSet.Slots != null)
                {
                    if (DefaultUnitEquipmentSet != null)
                    {
                        equipmentSet = (UnitEquipmentSet)XmlSerializableUnitEquipmentSet.PseudoClone(DefaultUnitEquipmentSet);
                    }
                    else
                    {
                        equipmentSet = (UnitEquipmentSet)XmlSerializableUnitEquipmentSet.Clone();
                    }
                }
                else if (DefaultUnitEquipmentSet != null)
                {
                    equipmentSet = (UnitEquipmentSet)DefaultUnitEquipmentSet.Clone();
                }
                else
                {
                    equipmentSet = new UnitEquipmentSet();
                    equipmentSet.Slots = new UnitEquipmentSet.Slot[0];
                }
            }
            return equipmentSet;
        }
        // Replacing the set does not clear the cost or ability caches built from the old one.
        set
        {
            equipmentSet = value;
        }
    }

    [XmlElement(Type = typeof(XmlNamedReference), ElementName = "UnitRankReference")]
    public XmlNamedReference UnitRankReference { get; set; }

    [XmlElement(Type = typeof(XmlNamedReference), ElementName = "UnlockUnitRankReference")]
    public XmlNamedReference[] UnlockedUnitRankReferences { get; set; }

    [XmlElement(ElementName = "UserDefinedName")]
    public string UserDefinedName
    {
        get
        {
            return userDefinedName;
        }
        set
        {
            userDefinedName = value;
        }
    }

    /// <summary>
    /// The raw set read from XML. The UnitEquipmentSet property merges it with the default before
    /// use.
    /// </summary>
    [XmlElement(Type = typeof(UnitEquipmentSet), ElementName = "UnitEquipmentSet")]
    public UnitEquipmentSet XmlSerializableUnitEquipmentSet { get; set; }

    /// <summary>
    /// Wrapped simulation object read by GetAttributeValue and GetSimulationObject.
    /// </summary>
    [XmlIgnore]
    public SimulationObjectWrapper Context { get; set; }
}

public static class UnitDesignExtension
{
    /// <summary>
    /// Uses the body reference's name rather than the design's Name, with the same #Model.Revision
    /// suffix.
    /// </summary>
    public static string GenerateName(this UnitDesign instance)
    {
        return string.Format("{0}#{1}.{2}", instance.UnitBodyDefinitionReference.Name, instance.Model, instance.ModelRevision);
    }

    /// <summary>
    /// Every token must pass. Token index i uses byte i/8 and bit i%8, so token 10 reads bit 2 of
    /// byte 1. Tokens with the global bit set are skipped, and tokens with the inverted bit set
    /// must fail to match. An empty token list gives true.
    /// </summary>
    public static bool CheckAgainstTag(this UnitDesign instance, PathTokens tokens)
    {
        for (int index = 0; index < tokens.Length; index++)
        {
            int byteIndex = index / 8;
            int bitIndex = index % 8;
            if (tokens.GetGlobalBit(bitIndex, byteIndex))
            {
                continue;
            }
            bool result = CheckAgainstTag(instance, tokens[index]);
            if (tokens.GetInvertedBit(bitIndex, byteIndex))
            {
                result = !result;
            }
            if (!result)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Matches the tag against the design's tags, then its descriptor names, then the body's tags
    /// and descriptor names, and returns true at the first hit.
    /// </summary>
    public static bool CheckAgainstTag(this UnitDesign instance, StaticString tag)
    {
        if (instance.Tags.Contains(tag))
        {
            return true;
        }
        for (int index = 0; index < instance.Descriptors.Length; index++)
        {
            if (instance.Descriptors[index].Name == tag)
            {
                return true;
            }
        }
        if (instance.UnitBodyDefinition != null)
        {
            if (instance.UnitBodyDefinition.Tags.Contains(tag))
            {
                return true;
            }
            for (int index = 0; index < instance.UnitBodyDefinition.Descriptors.Length; index++)
            {
                if (instance.UnitBodyDefinition.Descriptors[index].Name == tag)
                {
                    return true;
                }
            }
        }
        return false;
    }
}

public class UnitEquipmentSet : IBinarySerializable, ICloneable
{
    public static StaticString AccessoryType = "Accessory";

    [XmlElement(Type = typeof(UnitEquipmentSet.Slot), ElementName = "Slot")]
    public Slot[] Slots;

    public UnitEquipmentSet()
    {
    }

    /// <summary>
    /// The result follows the default set's slot count and order. Each default slot is replaced by
    /// this set's slot with the same Name when one exists, and slots missing from the default are
    /// dropped. For example, default [MainHand, OffHand] with saved [OffHand=X] gives [default
    /// MainHand, X]. If this set has null Slots, the result does too.
    /// </summary>
    public object PseudoClone(UnitEquipmentSet defaultEquipmentSet)
    {
        UnitEquipmentSet clone = new UnitEquipmentSet();
        if (Slots != null)
        {
            clone.Slots = new Slot[defaultEquipmentSet.Slots.Length];
            for (int index = 0; index < clone.Slots.Length; index++)
            {
                Slot defaultSlot = defaultEquipmentSet.Slots[index];
                bool found = false;
                for (int slotIndex = 0; slotIndex < Slots.Length; slotIndex++)
                {
                    if (Slots[slotIndex].Name == defaultSlot.Name)
                    {
                        clone.Slots[index] = Slots[slotIndex];
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    clone.Slots[index] = defaultEquipmentSet.Slots[index];
                }
            }
        }
        return clone;
    }

    /// <summary>
    /// A new array holding copies of the struct slots, so the clone can be changed without touching
    /// this set.
    /// </summary>
    public object Clone()
    {
        UnitEquipmentSet clone = new UnitEquipmentSet();
        if (Slots != null)
        {
            clone.Slots = new Slot[Slots.Length];
            for (int index = 0; index < clone.Slots.Length; index++)
            {
                clone.Slots[index] = Slots[index];
            }
        }
        return clone;
    }

    /// <summary>
    /// Reads a slot count followed by Name, ItemName and SlotType strings for each slot, in the
    /// order Serialize writes them.
    /// </summary>
    public void Deserialize(BinaryReader reader)
    {
        if (reader == null)
        {
            throw new ArgumentNullException("reader");
        }
        int count = reader.ReadInt32();
        Slots = new Slot[count];
        for (int index = 0; index < count; index++)
        {
            // Slot is a struct, so these assignments write straight into the array elements.
            Slots[index].Name = reader.ReadString();
            Slots[index].ItemName = reader.ReadString();
            // Serialize writes SlotType through its getter, which falls back to Name. An empty
            // slot type therefore comes back equal to Name after a round trip.
            Slots[index].SlotType = reader.ReadString();
        }
    }

    public void Serialize(BinaryWriter writer)
    {
        if (writer == null)
        {
            throw new ArgumentNullException("writer");
        }
        // A null slot array is written as count 0, so reading it back gives an empty array rather
        // than null.
        writer.Write(Slots == null ? 0 : Slots.Length);
        if (Slots != null)
        {
            for (int index = 0; index < Slots.Length; index++)
            {
                Slot slot = Slots[index];
                writer.Write(slot.Name.ToString() ?? string.Empty);
                writer.Write(slot.ItemName.ToString() ?? string.Empty);
                writer.Write(slot.SlotType.ToString() ?? string.Empty);
            }
        }
    }

    [ObjectExtension.DumpableStruct]
    public struct Slot
    {
        public static readonly StaticString MainHand = "MainHand";
        public static readonly StaticString OffHand = "OffHand";

        /// <summary>
        /// Empty means the slot type is the slot's Name; see the SlotType getter.
        /// </summary>
        private StaticString slotType;

        /// <summary>
        /// The XML attribute string is turned into a StaticString and stored in ItemName.
        /// </summary>
        [XmlAttribute("ItemName")]
        public string XmlSerializableItemName
        {
            get
            {
                return (string)ItemName;
            }
            set
            {
                ItemName = value;
            }
        }

        [XmlIgnore]
        public StaticString ItemName { get; set; }

        [XmlAttribute("SlotType")]
        public string XmlSerializableSlotType
        {
            get
            {
                return (string)SlotType;
            }
            set
            {
                SlotType = value;
            }
        }

        /// <summary>
        /// An empty stored type gives Name instead, so most slots need no SlotType attribute.
        /// </summary>
        [XmlIgnore]
        public StaticString SlotType
        {
            get
            {
                if (StaticString.IsNullOrEmpty(slotType))
                {
                    return Name;
                }
                return slotType;
            }
            set
            {
                slotType = value;
            }
        }

        /// <summary>
        /// The XML attribute string is turned into a StaticString and stored in Name, which also
        /// serves as the slot type when none is set.
        /// </summary>
        [XmlAttribute("Name")]
        public string XmlSerializableName
        {
            get
            {
                return (string)Name;
            }
            set
            {
                Name = value;
            }
        }

        [XmlIgnore]
        public StaticString Name { get; set; }
    }
}

/// <summary>
/// GetAbilities applies a bonus's abilities only when its Level is 0 or below.
/// </summary>
public struct UnitLevelBonus
{
    [XmlAttribute]
    public int Level { get; set; }

    [XmlElement(Type = typeof(UnitAbilityReference), ElementName = "UnitAbilityReference")]
    public UnitAbilityReference[] UnitAbilityReferences { get; set; }
}

public class UnitProfession : DatatableElement
{
    public UnitProfession()
    {
    }

    [XmlElement]
    public Droplist Droplist { get; set; }
}

/// <summary>
/// The base constructor first sets the UnitDesign category, and these constructors then overwrite
/// Category. TooltipClass keeps the base value.
/// </summary>
public class UnitProfile : UnitDesign
{
    public static readonly new string ReadOnlyCategory = "UnitProfile";

    public UnitProfile()
    {
        Category = ReadOnlyCategory;
    }

    public UnitProfile(string name)
    {
        Category = ReadOnlyCategory;
        Name = name;
    }

    public override bool CheckUnitAbility(StaticString unitAbilityName, int level = -1)
    {
        return base.CheckUnitAbility(unitAbilityName, level);
    }

    public override UnitAbilityReference[] GetAbilities()
    {
        return base.GetAbilities();
    }

    /// <summary>
    /// A default set given in XML replaces the body's. Because this property is virtual, the
    /// UnitEquipmentSet getter merges saved slots into this layout.
    /// </summary>
    [XmlIgnore]
    public override UnitEquipmentSet DefaultUnitEquipmentSet
    {
        get
        {
            if (XmlSerializableDefaultUnitEquipmentSet != null)
            {
                return XmlSerializableDefaultUnitEquipmentSet;
            }
            return base.DefaultUnitEquipmentSet;
        }
    }

    /// <summary>
    /// Always true for profiles.
    /// </summary>
    [XmlIgnore]
    public bool IsHero
    {
        get
        {
            return true;
        }
    }

    [XmlElement(Type = typeof(UnitAbilityReference), ElementName = "ProfileAbilityReferences")]
    public UnitAbilityReference[] ProfileAbilityReferences { get; set; }

    /// <summary>
    /// Set only through the XML attribute wrapper below, because the setter is private.
    /// </summary>
    [XmlIgnore]
    public StaticString ProfileGuiElementName { get; private set; }

    public XmlNamedReference UnitSkillAllocationSchemeReference { get; set; }

    [XmlElement(Type = typeof(UnitEquipmentSet), ElementName = "DefaultUnitEquipmentSet")]
    public UnitEquipmentSet XmlSerializableDefaultUnitEquipmentSet { get; set; }

    [XmlAttribute("ProfileGuiElementName")]
    public string XmlSerializableProfileGuiElementName
    {
        get
        {
            return (string)ProfileGuiElementName;
        }
        set
        {
            ProfileGuiElementName = value;
        }
    }
}

/// <summary>
/// Holds the list of names read from repeated Name elements.
/// </summary>
public class UnitProfileNames : DatatableElement
{
    [XmlElement("Name")]
    public string[] Names;

    public UnitProfileNames()
    {
    }
}
