/*
 * Defines a technology as an XML-serialized constructible element whose category and subcategory
 * are derived rather than stored. On a read of Category or SubCategory, a provider is resolved and
 * cached. That provider is the UnlockCategoryOverride element if present, otherwise the first
 * element the technology unlocks. If neither exists, both properties return StaticString.Empty and
 * the lookup is tried again on the next read. The setters for both are empty, so assigning either
 * has no effect.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using System.Xml.Serialization;

[XmlType("TechnologyDefinition")]
public class TechnologyDefinition : DepartmentOfScience.ConstructibleElement
{
    public static readonly string ReadOnlyCategory = "Technology";

    public static readonly string ReadOnlyDefaultClass = "ClassEmpire";

    /// <summary>
    /// Cache filled by GetUnlockCategoryProvider and shared by Category and SubCategory; it stays
    /// null while no provider is found.
    /// </summary>
    private ICategoryProvider overridedCategoryProvider;

    /// <summary>
    /// Defaults apply before XmlSerializer reads attributes, so a Visibility attribute in the data
    /// replaces Visible.
    /// </summary>
    public TechnologyDefinition()
    {
        this.Visibility = TechnologyDefinitionVisibility.Visible;
        this.DefaultClass = new StaticString(TechnologyDefinition.ReadOnlyDefaultClass);
        this.TooltipClass = new StaticString(TechnologyDefinition.ReadOnlyCategory);
    }

    /// <summary>
    /// StaticString names of particular technology definitions, built once when the class is first
    /// used.
    /// </summary>
    public static class Names
    {
        public static StaticString MarketplaceHeroes = new StaticString("TechnologyDefinitionMarketplaceHeroes");

        public static StaticString MarketplaceResources = new StaticString("TechnologyDefinitionMarketplaceResources");

        public static StaticString MarketplaceMercenaries = new StaticString("TechnologyDefinitionMarketplaceMercenaries");

        public static StaticString LandTrade = new StaticString("TechnologyDefinitionRoad");

        public static StaticString SeaTrade = new StaticString("TechnologyDefinitionDocks");

        public static StaticString WinterEffectImmunity = new StaticString("TechnologyDefinitionWinterShifters10");
    }

    /// <summary>
    /// Category pair read from the Category and SubCategory XML attributes; the string properties
    /// convert to and from StaticString so the serializer can handle them.
    /// </summary>
    public class CategoryProvider : ICategoryProvider
    {
        [XmlIgnore]
        public StaticString Category { get; set; }

        [XmlIgnore]
        public StaticString SubCategory { get; set; }

        [XmlAttribute("Category")]
        public string XmlSerializableCategory
        {
            get
            {
                return this.Category;
            }
            set
            {
                this.Category = value;
            }
        }

        [XmlAttribute("SubCategory")]
        public string XmlSerializableSubCategory
        {
            get
            {
                return this.SubCategory;
            }
            set
            {
                this.SubCategory = value;
            }
        }
    }

    [XmlAttribute("Visibility")]
    public TechnologyDefinitionVisibility Visibility
    {
        get;
        set;
    }

    [XmlAttribute("InvisibleReward")]
    public bool InvisibleReward
    {
        get;
        set;
    }

    [XmlElement("UnlockCategoryOverride")]
    public TechnologyDefinition.CategoryProvider UnlockCategoryOverride
    {
        get;
        set;
    }

    /// <summary>
    /// Cost reductions always use the fixed Technology category, regardless of the derived Category
    /// below.
    /// </summary>
    [XmlIgnore]
    public override StaticString CostReductionCategory
    {
        get
        {
            return TechnologyDefinition.ReadOnlyCategory;
        }
    }

    [XmlIgnore]
    public override StaticString Category
    {
        get
        {
            // A null result is not cached, so a technology with no override and no unlocks repeats
            // the search on every read.
            if (this.overridedCategoryProvider == null)
            {
                this.overridedCategoryProvider = this.GetUnlockCategoryProvider();
            }
            if (this.overridedCategoryProvider != null)
            {
                return this.overridedCategoryProvider.Category;
            }
            return StaticString.Empty;
        }
        // Empty on purpose in effect: the value is always derived from the provider, so
        // assignments are dropped.
        protected set
        {
        }
    }

    [XmlIgnore]
    public override StaticString SubCategory
    {
        get
        {
            if (this.overridedCategoryProvider == null)
            {
                this.overridedCategoryProvider = this.GetUnlockCategoryProvider();
            }
            if (this.overridedCategoryProvider != null)
            {
                return this.overridedCategoryProvider.SubCategory;
            }
            return StaticString.Empty;
        }
        protected set
        {
        }
    }

    /// <summary>
    /// The override takes precedence; otherwise an unlocked ConstructibleElement is itself returned
    /// as the ICategoryProvider. For example, a technology with no override that unlocks an
    /// improvement and then a unit reports the improvement's category.
    /// </summary>
    private ICategoryProvider GetUnlockCategoryProvider()
    {
        if (this.UnlockCategoryOverride != null)
        {
            return this.UnlockCategoryOverride;
        }
        IEnumerable<ConstructibleElement> unlocksByTechnology = this.GetUnlocksByTechnology();
        if (unlocksByTechnology != null)
        {
            // Returns on the first element, so only the first unlock counts; an empty sequence
            // falls through to null.
            foreach (ConstructibleElement constructibleElement in unlocksByTechnology)
            {
                return constructibleElement;
            }
        }
        return null;
    }
}
