/*
 * Holds two pieces. The first is the data definition of something that can be built, read from
 * XML. The second is the runtime record of one such build in progress. A definition combines its
 * own XML values with those of the definitions it names to inherit from, using reflection in
 * GetInheritPropertyValues. It caches each combined array on first read; costs are also merged by
 * resource and timing. A Construction is created from a definition and keeps one resource stock
 * per merged cost, in the same order. It forwards category and descriptor queries to the
 * definition, writes and reads its state as XML, and builds world-mapping data for elements that
 * have placement cursors.
 */
global using ConstructibleElement = DepartmentOfIndustry.ConstructibleElement;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Xml;

public partial class DepartmentOfIndustry
{
/// <summary>
/// Abstract definition filled by XML deserialization. Derived arrays (costs, prerequisites,
/// descriptor references, cost reductions) are built on first read and cached in private fields.
/// Nothing in this class clears those fields afterwards, so the first read fixes each value.
/// </summary>
public abstract class ConstructibleElement : DatatableElement, IDatatableElementWithCategory, ICategoryProvider, IDescriptorEffectProvider
{
    #region Xml properties
    /// <summary>
    /// /!\ Warning, Don't remove the prefix Xml. XmlSerialization library craft this name directly.
    /// </summary>
    [XmlAttribute("Category")]
    public string XmlSerializableCategory
    {
        get
        {
            // Converts the StaticString Category to the plain string the XML attribute carries;
            // the setter below converts back.
            return (string)this.Category;
        }

        set
        {
            this.Category = value;
        }
    }

    /// <summary>
    /// /!\ Warning, Don't remove the prefix Xml. XmlSerialization library craft this name directly.
    /// </summary>
    [XmlAttribute("SubCategory")]
    public string XmlSerializableSubCategory
    {
        get
        {
            return (string)this.SubCategory;
        }

        set
        {
            this.SubCategory = value;
        }
    }

    /// <summary>
    /// /!\ Warning, Don't remove the prefix Xml. XmlSerialization library craft this name directly.
    /// </summary>
    [XmlElement(Type = typeof(XmlNamedReference), ElementName = "ConstructibleElementReferenceToInheritFrom")]
    public XmlNamedReference[] ConstructibleElementReferencesToInheritFrom { get; set; }

    /// <summary>
    /// /!\ Warning, Don't remove the prefix Xml. XmlSerialization library craft this name directly.
    /// </summary>
    [XmlElement(Type = typeof(ConstructionCost), ElementName = "Cost")]
    [XmlElement(Type = typeof(PopulationConstructionCost), ElementName = "PopulationCost")]
    [XmlElement(Type = typeof(CustomConstructionCost), ElementName = "CustomCost")]
    [XmlElement(Type = typeof(CurveCustomConstructionCost), ElementName = "CurveCustomCost")]
    public object[] XmlSerializableCosts { get; set; }

    /// <summary>
    /// /!\ Warning, Don't remove the prefix Xml. XmlSerialization library craft this name directly.
    /// </summary>
    [XmlElement(Type = typeof(CostReductionReference), ElementName = "CostReductionReference")]
    public CostReductionReference[] XmlSerializableCostReductionReferences { get; set; }

    /// <summary>
    /// /!\ Warning, Don't remove the prefix Xml. XmlSerialization library craft this name directly.
    /// </summary>
    [XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    [XmlElement(Type = typeof(DownloadableContentPrerequisite), ElementName = "DownloadableContentPrerequisite")]
    [XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
    public Prerequisite[] XmlSerializablePrerequisites { get; set; }

    /// <summary>
    /// /!\ Warning, Don't remove the prefix Xml. XmlSerialization library craft this name directly.
    /// </summary>
    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

    /// <summary>
    /// /!\ Warning, Don't remove the prefix Xml. XmlSerialization library craft this name directly.
    /// </summary>
    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "ConstructionQueueSimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableConstructionQueueSimulationDescriptorReferences { get; set; }
    #endregion

    #region IDatatableElementWithCategory implementation

    /// <summary>
    /// Set through XmlSerializableCategory when read from XML. The constructor starts it at an
    /// empty string, so an element with no Category attribute skips the category-keyed cost
    /// reduction lookup.
    /// </summary>
    [XmlIgnore]
    public virtual StaticString Category { get; protected set; }

    #endregion

    #region ICategoryProvider implementation

    /// <summary>
    /// The key CostReductions looks up first in the cost reduction database; by default it is the
    /// element's own Category, and overrides can point it elsewhere.
    /// </summary>
    [XmlIgnore]
    public virtual StaticString CostReductionCategory
    {
        get
        {
            return this.Category;
        }
    }

    #endregion

    #region IDescriptorEffectProvider implementation

    [XmlIgnore]
    public StaticString DefaultClass { get; protected set; }

    #endregion

    [XmlElement(Type = typeof(AIInfo), ElementName = "AIInfo")]
    public AIInfo AIInfo { get; set; }

    /// <summary>
    /// Resolves SimulationDescriptorReferences, parents' references included, into descriptors,
    /// passing the descriptors field by reference to the helper as its cache.
    /// </summary>
    [XmlIgnore]
    public SimulationDescriptor[] Descriptors
    {
        get
        {
            return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.SimulationDescriptorReferences, ref this.descriptors);
        }
    }

    [XmlIgnore]
    public virtual SimulationDescriptor[] ConstructionQueueDescriptors
    {
        get
        {
            return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.ConstructionQueueSimulationDescriptorReferences, ref this.constructionQueueDescriptors);
        }
    }

    /// <summary>
    /// On first read, gathers this element's XML costs followed by every parent's already merged
    /// Costs, then merges them through AddCosts. For example, an own cost of 10 plus a parent cost
    /// of 5 on the same resource, with the same instant flags, becomes one cost of 15. The merged
    /// array is cached.
    /// </summary>
    [XmlIgnore]
    public virtual IConstructionCost[] Costs
    {
        get
        {
            if (this.costs == null)
            {
                List<IConstructionCost> finalCosts = new List<IConstructionCost>();
                // The helper stores the raw concatenation into this.costs through the ref
                // argument; the next two lines replace it with the merged array. If the helper
                // returns null, AddCosts does nothing and the cache becomes an empty array.
                this.costs = this.GetInheritPropertyValues<IConstructionCost>(ref this.costs, "XmlSerializableCosts", "Costs");
                AddCosts(this.costs, ref finalCosts);
                this.costs = finalCosts.ToArray();
            }

            return this.costs;
        }
    }

    /// <summary>
    /// On first read, collects the reduction named by CostReductionCategory, then one per entry in
    /// CostReductionReferences, in order. Names missing from the database are skipped silently.
    /// Nothing removes duplicates: a reduction reached both by category and by reference appears
    /// twice. The result is cached.
    /// </summary>
    [XmlIgnore]
    public CostReduction[] CostReductions
    {
        get
        {
            if (this.costReductions == null)
            {
                IDatabase<CostReduction> costReductionDatabase = Databases.GetDatabase<CostReduction>(false);
                CostReductionReference[] costReductionReferences = this.CostReductionReferences;
                CostReduction costReduction;
                List<CostReduction> costReductionList = new List<CostReduction>();
                if (!StaticString.IsNullOrEmpty(this.CostReductionCategory) && costReductionDatabase.TryGetValue(this.CostReductionCategory, out costReduction))
                {
                    costReductionList.Add(costReduction);
                }

                if (costReductionReferences != null && costReductionReferences.Length > 0)
                {
                    for (int index = 0; index < costReductionReferences.Length; index++)
                    {
                        if (costReductionDatabase.TryGetValue(costReductionReferences[index].CostReductionName, out costReduction))
                        {
                            costReductionList.Add(costReduction);
                        }
                    }
                }

                this.costReductions = costReductionList.ToArray();
            }

            return this.costReductions;
        }
    }

    /// <summary>
    /// This element's own references followed by each parent's, combined and cached by
    /// GetInheritPropertyValues.
    /// </summary>
    [XmlIgnore]
    public virtual CostReductionReference[] CostReductionReferences
    {
        get
        {
            return this.GetInheritPropertyValues<CostReductionReference>(ref this.costReductionReferences, "XmlSerializableCostReductionReferences", "CostReductionReferences");
        }
    }

    /// <summary>
    /// The constructor sets this to -1, so it stays -1 when the XML omits the attribute.
    /// </summary>
    [XmlAttribute]
    public float ExperienceReward { get; set; }

    /// <summary>
    /// A unique element is built once at most (a city improvement, a district improvement...);
    /// the data may say otherwise.
    /// </summary>
    [XmlAttribute]
    public bool IsUnique { get; set; }

    /// <summary>
    /// Own XML prerequisites come first, then each parent's full Prerequisites array in reference
    /// order; cached after the first read.
    /// </summary>
    [XmlIgnore]
    public virtual Prerequisite[] Prerequisites
    {
        get
        {
            return this.GetInheritPropertyValues<Prerequisite>(ref this.prerequisites, "XmlSerializablePrerequisites", "Prerequisites");
        }
    }

    /// <summary>
    /// Own XML descriptor references plus each parent's; Descriptors resolves this array into
    /// descriptors.
    /// </summary>
    [XmlIgnore]
    public SimulationDescriptorReference[] SimulationDescriptorReferences
    {
        get
        {
            return this.GetInheritPropertyValues<SimulationDescriptorReference>(ref this.simulationDescriptorReferences, "XmlSerializableSimulationDescriptorReferences", "SimulationDescriptorReferences");
        }
    }

    /// <summary>
    /// Same combination as SimulationDescriptorReferences, but from the construction-queue
    /// descriptor elements.
    /// </summary>
    [XmlIgnore]
    public SimulationDescriptorReference[] ConstructionQueueSimulationDescriptorReferences
    {
        get
        {
            return this.GetInheritPropertyValues<SimulationDescriptorReference>(ref this.constructionQueueSimulationDescriptorReferences, "XmlSerializableConstructionQueueSimulationDescriptorReferences", "ConstructionQueueSimulationDescriptorReferences");
        }
    }

    /// <summary>
    /// When no subcategory is set, takes the first parent, in reference order, whose subCategory
    /// field is non-empty, and stores it, so a found value is looked up only once. It reads the
    /// parent's field, not the parent's property, so a parent whose own value comes only from its
    /// ancestors contributes nothing unless that parent's getter has already run. If nothing is
    /// found, the search repeats on every read.
    /// </summary>
    [XmlIgnore]
    public virtual StaticString SubCategory
    {
        get
        {
            if (StaticString.IsNullOrEmpty(this.subCategory) && this.ConstructibleElementReferencesToInheritFrom != null)
            {
                IDatabase<ConstructibleElement> constructibleElementDatabase = Databases.GetDatabase<ConstructibleElement>(false);
                for (int index = 0; index < this.ConstructibleElementReferencesToInheritFrom.Length; index++)
                {
                    ConstructibleElement constructibleElement;
                    if (constructibleElementDatabase.TryGetValue(this.ConstructibleElementReferencesToInheritFrom[index].Name, out constructibleElement) 
                        && !StaticString.IsNullOrEmpty(constructibleElement.subCategory))
                    {
                        this.subCategory = constructibleElement.subCategory;
                        break;
                    }
                }
            }

            return this.subCategory;
        }

        protected set
        {
            this.subCategory = value;
        }
    }

    /// <summary>
    /// Created empty on first read, so callers such as Construction.TryResolve can call Contains
    /// without a null check.
    /// </summary>
    [XmlElement]
    public Tags Tags
    {
        get
        {
            if(this.tags == null)
                this.tags = new Tags();
            return this.tags;
        }
        set
        {
            this.tags = value;
        }
    }

    /// <summary>
    /// Tag values an element's Tags can carry.
    /// </summary>
    public static readonly StaticString TagFree = "Free";
    public static readonly StaticString TagNoBuyout = "NoBuyout";
    public static readonly StaticString TagNoNotification = "NoNotification";

    [XmlIgnore]
    public StaticString TooltipClass { get; protected set; }

    [XmlElement]
    public virtual float BuyoutCostModifier { get; set; }

    /// <summary>
    /// /!\ Warning, Don't remove the prefix Xml. XmlSerialization library craft this name directly.
    /// </summary>
    [XmlElement(ElementName = "XmlMappingOverride", Type = typeof(StringObjectPair))]
    public StringObjectPair[] XmlMappingProperties { get; set; }

    /// <summary>
    /// Caches for the derived arrays. A null value means the array has not been computed yet;
    /// GetInheritPropertyValues returns any non-null value as is.
    /// </summary>
    [XmlIgnore]
    private IConstructionCost[] costs;

    [XmlIgnore]
    private CostReduction[] costReductions;

    [XmlIgnore]
    private CostReductionReference[] costReductionReferences;

    [XmlIgnore]
    private SimulationDescriptor[] descriptors;

    [XmlIgnore]
    private SimulationDescriptor[] constructionQueueDescriptors;

    [XmlIgnore]
    private Prerequisite[] prerequisites;

    [XmlIgnore]
    private SimulationDescriptorReference[] simulationDescriptorReferences;

    [XmlIgnore]
    private SimulationDescriptorReference[] constructionQueueSimulationDescriptorReferences;

    [XmlIgnore]
    private StaticString subCategory;

    [XmlIgnore]
    private Tags tags;

    /// <summary>
    /// Runs before the XML serializer assigns attributes, so these values remain only when the
    /// attributes are absent.
    /// </summary>
    public ConstructibleElement()
    {
        this.ExperienceReward = -1f;
        this.Category = string.Empty;
    }

    public override string ToString()
    {
        return this.Name;
    }

    /// <summary>
    /// Virtual entry point for IDescriptorEffectProvider; the base returns the resolved
    /// Descriptors.
    /// </summary>
    public virtual IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        return this.Descriptors;
    }

    /// <summary>
    /// Null input is a no-op. Otherwise each cost is merged into finalCosts in array order, so the
    /// first occurrence of a resource and timing keeps its position.
    /// </summary>
    protected static void AddCosts(IConstructionCost[] constructionCosts, ref List<IConstructionCost> finalCosts)
    {
        if (constructionCosts == null)
        {
            return;
        }

        for (int index = 0; index < constructionCosts.Length; index++)
        {
            IConstructionCost constructionCost = constructionCosts[index];
            AddCost(constructionCost, ref finalCosts);
        }
    }

    /// <summary>
    /// A null entry throws. Custom and curve-custom costs are always appended on their own, so two
    /// custom costs on one resource stay separate.
    /// </summary>
    private static void AddCost(IConstructionCost cost, ref List<IConstructionCost> finalCosts)
    {
        if (cost == null)
        {
            throw new ArgumentNullException("cost");
        }

        if (cost is CustomConstructionCost)
        {
            finalCosts.Add(cost.Clone());
            return;
        }

        if (cost is CurveCustomConstructionCost)
        {
            finalCosts.Add(cost.Clone());
            return;
        }

        // Costs are merged only when their runtime type, resource name, Instant and
        // InstantOnCompletion all match. Two non-instant ConstructionCosts of 30 on one resource
        // become one entry of 60. An instant and a non-instant cost on that resource stay as two
        // entries.
        IConstructionCost matchCost = finalCosts.Find(match => match.GetType() == cost.GetType() && match.ResourceName == cost.ResourceName && match.Instant == cost.Instant && match.InstantOnCompletion == cost.InstantOnCompletion);

        if (matchCost != null)
        {
            ConstructionCost realCost = cost as ConstructionCost;
            PopulationConstructionCost populationCost = cost as PopulationConstructionCost;
            if (realCost != null)
            {
                ConstructionCost realMatchCost = matchCost as ConstructionCost;
                Diagnostics.Assert(realMatchCost != null);
                // The match was found by exact runtime type, so the cast on the match succeeds
                // whenever the incoming cost is a ConstructionCost.
                realMatchCost.Value += realCost.Value;
            }
            else if (populationCost != null)
            {
                PopulationConstructionCost populationMatchCost = matchCost as PopulationConstructionCost;
                Diagnostics.Assert(populationMatchCost != null);

                populationMatchCost.PopulationValue += populationCost.PopulationValue;
            }
            else
            {
                // A matching cost of another type is added as its own entry instead of being
                // summed.
                Diagnostics.LogWarning("Unknown type of cost, it will not be merged.");
                finalCosts.Add(cost.Clone());
            }
        }
        else
        {
            finalCosts.Add(cost.Clone());
        }
    }

    /// <summary>
    /// Returns the cached array when it is non-null. Otherwise it reads propertyName on this
    /// element, by reflection on elementType (ConstructibleElement by default), to get the own XML
    /// values. It then reads parentPropertyName on each parent, which runs that parent's own
    /// combining getter, so inheritance chains through grandparents. Own values come first, then
    /// each parent's in reference order. The result is stored in the caller's field through array.
    /// </summary>
    protected T[] GetInheritPropertyValues<T>(ref T[] array, string propertyName, string parentPropertyName, Type elementType = null)
    {
        if (string.IsNullOrEmpty(propertyName))
        {
            throw new ArgumentNullException(propertyName);
        }

        if (string.IsNullOrEmpty(parentPropertyName))
        {
            throw new ArgumentNullException(parentPropertyName);
        }

        if (array != null)
        {
            return array;
        }

        if (elementType == null)
        {
            elementType = typeof(ConstructibleElement);
        }

        var costList = new List<T>();
        var property = elementType.GetProperty(propertyName);
        // A missing own property returns null without touching the cache, so every later call
        // tries again and logs again.
        if (property == null)
        {
            Diagnostics.LogError("The property {0} doesn't exist in an object of type ConstructibleElement.", propertyName);
            return null;
        }

        // IEnumerable and Cast let an object[] such as XmlSerializableCosts become a T[]; an
        // element that is not a T throws InvalidCastException here.
        var values = (property.GetValue(this, null) as System.Collections.IEnumerable)?.Cast<T>().ToArray();
        if (values != null)
        {
            costList.AddRange(values);
        }

        // If the parent property is missing, an error is logged and only the element's own values
        // are kept and cached.
        property = elementType.GetProperty(parentPropertyName);
        if (property == null)
        {
            Diagnostics.LogError("The property {0} doesn't exist in an object of type ConstructibleElement.", parentPropertyName);
        }
        else
        {
            if (this.ConstructibleElementReferencesToInheritFrom != null)
            {
                IDatabase<ConstructibleElement> constructibleElementDatabase = Databases.GetDatabase<ConstructibleElement>(false);
                Diagnostics.Assert(constructibleElementDatabase != null);

                for (int index = 0; index < this.ConstructibleElementReferencesToInheritFrom.Length; index++)
                {
                    var reference = this.ConstructibleElementReferencesToInheritFrom[index];
                    ConstructibleElement constructibleElement;
                    // A reference whose name is not in the database is warned about and skipped;
                    // the other parents are still read.
                    if (constructibleElementDatabase.TryGetValue(reference, out constructibleElement) == false)
                    {
                        Diagnostics.LogWarning("Can't found the constructible element to inherit from ({0}) for the constructible element {1}.", reference, this.Name);
                        continue;
                    }

                    Diagnostics.Assert(constructibleElement != null);
                    // This only detects a direct two-element cycle, logs it and skips that parent.
                    // A longer cycle is not caught here.
                    if (constructibleElement.ConstructibleElementReferencesToInheritFrom != null && Array.Find(constructibleElement.ConstructibleElementReferencesToInheritFrom, (XmlNamedReference r) => r.Name == this.Name) != null)
                    {
                        Diagnostics.LogError("You have a cyclic inheritance with constructible elements {0} and {1}.", this.Name, constructibleElement.Name);
                        continue;
                    }

                    // The parent's getter must return exactly a T[]; a null or differently typed
                    // value gives null and that parent adds nothing.
                    values = property.GetValue(constructibleElement, null) as T[];
                    if (values == null)
                    {
                        continue;
                    }

                    costList.AddRange(values);
                }
            }
        }

        // An empty result is still a non-null array, so it is cached like any other.
        array = costList.ToArray();
        return array;
    }

    /// <summary>
    /// One XmlMappingOverride entry: its Name attribute is the key and its element text is the
    /// value. Construction.TryResolve registers each pair into the mapping interpreter context.
    /// </summary>
    public class StringObjectPair
    {
        [XmlAttribute("Name")]
        public string Key { get; set; }

        [XmlText]
        public string Value { get; set; }
    }
}
}

#region ConstructibleElementEventArgs
/// <summary>
/// Carries the definition an event is about; it is set once in the constructor.
/// </summary>
public class ConstructibleElementEventArgs : EventArgs
{
    public ConstructibleElementEventArgs(ConstructibleElement constructibleElement)
    {
        ConstructibleElement = constructibleElement;
    }

    public ConstructibleElement ConstructibleElement { get; private set; }
}
#endregion

/// <summary>
/// One build of a ConstructibleElement. It wraps a simulation object named "Construction#" plus its
/// GUID and keeps, in CurrentConstructionStock, one stock per merged cost of the definition, at the
/// same index. Category, subcategory, default class and descriptors are forwarded to the
/// definition, so those members need ConstructibleElement to be set.
/// </summary>
public class Construction : Cyrotor.Unity.Simulation.SimulationObjectWrapper, Cyrotor.Xml.Serialization.IXmlSerializable, IGameEntity, ICategoryProvider, IDescriptorEffectProvider, IPropertyEffectFeatureProvider, IWorldEntityMappingOverride
{
    protected bool isInProgress;
    /// <summary>
    /// Shared by all instances and filled on the first placement-cursor resolve of a
    /// point-of-interest improvement.
    /// </summary>
    static IDatabase<PointOfInterestTemplate> pointOfInterestTemplateDatabase;

    /// <summary>
    /// Leaves every property at its default; ReadXml sets them from the stored state.
    /// </summary>
    public Construction()
    {
    }

    public Construction(ConstructibleElement constructibleElement, GameEntityGUID guid, StaticString affinityMappingName, SimulationObject context) : base("Construction#" + guid)
    {
        Diagnostics.Assert(constructibleElement != null);

        this.IsInProgress = false;
        this.WasInProgress = false;

        this.GUID = guid;
        this.AffinityMappingName = affinityMappingName;
        this.ConstructibleElement = constructibleElement;
        this.ConstructibleElementName = constructibleElement.Name;

        // Stock i tracks the resource of Costs[i]. Custom costs are not merged, so two entries can
        // name the same resource; GetSpecificConstructionStock then returns only the first.
        if (constructibleElement.Costs == null)
        {
            this.CurrentConstructionStock = new ConstructionResourceStock[0];
        }
        else
        {
            // Costs is cached on the definition, so these repeated reads see the same array and
            // the stock count matches the cost count.
            this.CurrentConstructionStock = new ConstructionResourceStock[constructibleElement.Costs.Length];
            for (int i = 0; i < constructibleElement.Costs.Length; i++)
            {
                this.CurrentConstructionStock[i] = new ConstructionResourceStock(constructibleElement.Costs[i].ResourceName, context);
            }
        }
        // Default position; the overload that takes a WorldPosition overwrites it after this
        // constructor runs.
        this.WorldPosition = WorldPosition.Zero;
    }

    public Construction(ConstructibleElement constructibleElement, GameEntityGUID guid, StaticString affinityMappingName, WorldPosition worldPosition, SimulationObject context) : this(constructibleElement, guid, affinityMappingName, context)
    {
        this.WorldPosition = worldPosition;
    }

    public static readonly string ReadOnlyCategory = "Construction";

    #region Empire relations management

    public StaticString AffinityMappingName { get; private set; }
    public bool IsBuyout { get; set; }

    public ConstructibleElement ConstructibleElement { get; set; }
    public StaticString ConstructibleElementName { get; private set; }
    public ConstructionResourceStock[] CurrentConstructionStock { get; private set; }
    public GameEntityGUID GUID { get; private set; }
    public bool IsInProgress 
    {
        get
        {
            return this.isInProgress;
        }
        set
        {
            this.isInProgress = value;
        }
    }
    public bool WasInProgress { get; set; }
    public WorldPosition WorldPosition { get; set; }

    /// <summary>
    /// Builds a construction and attaches the "ClassConstruction" descriptor when the descriptor
    /// database exists and contains it. Otherwise the construction is returned without that
    /// descriptor and no error is raised.
    /// </summary>
    public static Construction Instantiate(ConstructibleElement constructibleElement, GameEntityGUID guid, StaticString affinityMappingName, SimulationObject context)
    {
        var construction = new Construction(constructibleElement, guid, affinityMappingName, context);

        IDatabase<SimulationDescriptor> simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
        SimulationDescriptor descriptor;
        if (simulationDescriptorDatabase != null && simulationDescriptorDatabase.TryGetValue((StaticString)"ClassConstruction", out descriptor))
        {
            construction.AddDescriptor(descriptor, false);
        }

        return construction;
    }

    /// <summary>
    /// These explicit implementations forward to the definition. They depend on
    /// ConstructibleElement being non-null, and Dispose sets it to null.
    /// </summary>
    StaticString ICategoryProvider.Category
    {
        get { return this.ConstructibleElement.Category; }
    }

    StaticString ICategoryProvider.SubCategory
    {
        get { return this.ConstructibleElement.SubCategory; }
    }

    StaticString IDescriptorEffectProvider.DefaultClass
    {
        get { return this.ConstructibleElement.DefaultClass; }
    }

    IEnumerable<SimulationDescriptor> IDescriptorEffectProvider.GetDescriptors()
    {
        return this.ConstructibleElement.Descriptors;
    }
    #endregion

    #region IPropertyEffectFeatureProvider
    SimulationObject IPropertyEffectFeatureProvider.GetSimulationObject()
    {
        return this.SimulationObject;
    }
    #endregion

    #region IWorldEntityMappingOverride

    /// <summary>
    /// Succeeds with "ClassConstruction" only when the definition's runtime type carries a
    /// WorldPlacementCursorAttribute, inherited ones included, or its tags contain the colossus
    /// tag. Otherwise it yields an empty string and false. The context overload below applies the
    /// same test, so the two agree on when an override applies.
    /// </summary>
    bool IWorldEntityMappingOverride.TryResolve(out string mappingName)
    {
        if (this.ConstructibleElement != null)
        {
            object[] worldPlacementCursorAttributes = this.ConstructibleElement.GetType().GetCustomAttributes(typeof(WorldPlacementCursorAttribute), true);
            if (worldPlacementCursorAttributes == null || worldPlacementCursorAttributes.Length == 0)
            {
                if (this.ConstructibleElement.Tags.Contains(DownloadableContent9.TagColossus))
                {
                    worldPlacementCursorAttributes = new object[] { new ColossusWorldPlacementCursorAttribute() };
                }
            }

            if (worldPlacementCursorAttributes != null && worldPlacementCursorAttributes.Length > 0)
            {
                mappingName = "ClassConstruction";
                return true;
            }
        }

        mappingName = string.Empty;
        return false;
    }

    /// <summary>
    /// Uses the same cursor test as the other overload. It registers into a new interpreter
    /// context, in order: the definition's name and category, the affinity, any point-of-interest
    /// template properties, a unit design's body reference, and finally the definition's XML
    /// mapping overrides. On failure the context is null.
    /// </summary>
    bool IWorldEntityMappingOverride.TryResolve(out InterpreterContext context)
    {
        if (this.ConstructibleElement != null)
        {
            object[] worldPlacementCursorAttributes = this.ConstructibleElement.GetType().GetCustomAttributes(typeof(WorldPlacementCursorAttribute), true);
            if (worldPlacementCursorAttributes == null || worldPlacementCursorAttributes.Length == 0)
            {
                if (this.ConstructibleElement.Tags.Contains(DownloadableContent9.TagColossus))
                {
                    worldPlacementCursorAttributes = new object[] { new ColossusWorldPlacementCursorAttribute() };
                }
            }

            if (worldPlacementCursorAttributes != null && worldPlacementCursorAttributes.Length > 0)
            {

                context = new InterpreterContext(null);
                context.Register("ConstructibleElementName", this.ConstructibleElement.Name);
                context.Register("ConstructibleElementCategory", this.ConstructibleElement.Category);

                string prefix = "AffinityMapping";
                string affinityName = this.AffinityMappingName;

                // A name of "AffinityMappingX" is registered as "X" under the key
                // "AffinityMapping"; a name without the prefix is registered unchanged.
                if (affinityName.StartsWith(prefix))
                {
                    affinityName = affinityName.Substring(prefix.Length);
                }

                context.Register(prefix, affinityName);

                if (this.ConstructibleElement is PointOfInterestImprovementDefinition)
                {
                    // Fetched once and then reused by every instance through the static field.
                    if (pointOfInterestTemplateDatabase == null)
                    {
                        pointOfInterestTemplateDatabase = Databases.GetDatabase<PointOfInterestTemplate>(false);
                    }

                    Diagnostics.Assert(this.ConstructibleElement != null);
                    Diagnostics.Assert(this.ConstructibleElement is PointOfInterestImprovementDefinition);
                    PointOfInterestTemplate poiTemplate;
                    string templateName = (this.ConstructibleElement as PointOfInterestImprovementDefinition).PointOfInterestTemplateName;
                    // When the template name is not found, no template properties are registered
                    // and resolution still succeeds.
                    if (pointOfInterestTemplateDatabase.TryGetValue(templateName, out poiTemplate))
                    {
                        foreach (var prop in poiTemplate.Properties)
                        {
                            context.Register(prop.Key, prop.Value);
                        }
                    }
                }

                if (this.ConstructibleElement is UnitDesign)
                {
                    context.Register("UnitBodyDefinition", (this.ConstructibleElement as UnitDesign).UnitBodyDefinitionReference);
                }

                if (this.ConstructibleElement.XmlMappingProperties != null)
                {
                    for (int i = 0; i < this.ConstructibleElement.XmlMappingProperties.Length; i++)
                    {
                        context.Register(this.ConstructibleElement.XmlMappingProperties[i].Key, this.ConstructibleElement.XmlMappingProperties[i].Value);
                    }
                }

                return true;
            }
        }

        context = null;
        return false;
    }

    #endregion

    #region IXmlSerializable Members

    /// <summary>
    /// The read order must mirror WriteXml: attributes, base state, element name, position, then
    /// the Resources block. If the stored name is not in the database, ConstructibleElement keeps
    /// its previous value, which is null after the parameterless constructor.
    /// </summary>
    public override void ReadXml(Cyrotor.Xml.XmlReader reader)
    {
        this.GUID = (GameEntityGUID)reader.GetAttribute<ulong>("GUID");
        this.AffinityMappingName = reader.GetAttribute("AffinityMappingName");
        this.IsBuyout = reader.GetAttribute<bool>("IsBuyout");
        this.IsInProgress = reader.GetAttribute<bool>("IsInProgress");
        this.WasInProgress = reader.GetAttribute<bool>("WasInProgress");

        base.ReadXml(reader);
        this.ConstructibleElementName = reader.ReadElementString("ConstructibleElementName");

        IDatabase<ConstructibleElement> database = Databases.GetDatabase<ConstructibleElement>(true);
        ConstructibleElement constructibleElement = null;
        if (database.TryGetValue(this.ConstructibleElementName, out constructibleElement))
        {
            this.ConstructibleElement = constructibleElement;
        }

        this.WorldPosition = reader.ReadElementSerializable<WorldPosition>();

        // Count is read from the Resources element's attributes before entering it. It sizes the
        // stock array even when the definition's cost count has since changed.
        var count = reader.GetAttribute<int>("Count");
        reader.ReadStartElement("Resources");
        this.CurrentConstructionStock = new ConstructionResourceStock[count];
        if (count > 0)
        {
            for (int index = 0; index < count; index++)
            {
                // Each Stock is an empty element whose data sits in its attributes. Stocks are
                // rebuilt here with a null simulation context, while the constructor passes the
                // given context.
                var propertyName = reader.GetAttribute("PropertyName");
                var stockValue = reader.GetAttribute<float>("Value");
                reader.ReadStartElement("Stock");
                reader.ReadEndElement("Stock");
                this.CurrentConstructionStock[index] = new ConstructionResourceStock(propertyName, null);
                this.CurrentConstructionStock[index].Stock = stockValue;
            }
        }
        reader.ReadEndElement("Resources");
    }

    public override void WriteXml(Cyrotor.Xml.XmlWriter writer)
    {
        {
            writer.WriteAttributeString<ulong>("GUID", this.GUID);
            writer.WriteAttributeString<string>("AffinityMappingName", this.AffinityMappingName);
            writer.WriteAttributeString<bool>("IsBuyout", this.IsBuyout);
            writer.WriteAttributeString<bool>("IsInProgress", this.IsInProgress);
            writer.WriteAttributeString<bool>("WasInProgress", this.WasInProgress);
            base.WriteXml(writer);
            // A unit design is written under its FullName instead of Name, and ReadXml looks up
            // whichever string was written.
            string name = (!(this.ConstructibleElement is UnitDesign)) ? this.ConstructibleElement.Name : (this.ConstructibleElement as UnitDesign).FullName;
            writer.WriteElementString("ConstructibleElementName", name);

            Cyrotor.Xml.Serialization.IXmlSerializable writable = this.WorldPosition;
            writer.WriteElementSerializable<Cyrotor.Xml.Serialization.IXmlSerializable>(ref writable);

            writer.WriteStartElement("Resources");
            // Count is written as zero when Costs is null, matching the empty stock array the
            // constructor makes in that case.
            if (this.ConstructibleElement.Costs == null)
            {
                writer.WriteAttributeString<int>("Count", 0);
            }
            else
            {
                writer.WriteAttributeString<int>("Count", this.CurrentConstructionStock.Length);
                for (int i = 0; i < this.CurrentConstructionStock.Length; i++)
                {
                    writer.WriteStartElement("Stock");
                    writer.WriteAttributeString<StaticString>("PropertyName", this.CurrentConstructionStock[i].PropertyName);
                    writer.WriteAttributeString<float>("Value", this.CurrentConstructionStock[i].Stock);
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }
    }

    #endregion

    /// <summary>
    /// Linear scan that returns the first stock whose property name matches. An unknown name
    /// returns 0, the same as an empty stock.
    /// </summary>
    public float GetSpecificConstructionStock(StaticString propertyName)
    {
        for (int i = 0; i < this.CurrentConstructionStock.Length; i++)
        {
            if (this.CurrentConstructionStock[i].PropertyName == propertyName)
            {
                return this.CurrentConstructionStock[i].Stock;
            }
        }

        return 0f;
    }

    /// <summary>
    /// Replaces the definition and its name but keeps CurrentConstructionStock, so the stocks still
    /// follow the previous definition's cost order.
    /// </summary>
    internal void SwapConstructibleElement(ConstructibleElement newElement)
    {
        this.ConstructibleElement = newElement;
        this.ConstructibleElementName = newElement.Name;
    }

    /// <summary>
    /// After disposal the definition is null and the stock array is empty, so
    /// GetSpecificConstructionStock returns 0 for every name.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        this.ConstructibleElement = null;
        this.CurrentConstructionStock = new ConstructionResourceStock[0];
    }
}
#region ConstructionChangeEventArgs
/// <summary>
/// Describes a change to a construction: the action taken, the entity it belongs to, and the
/// construction itself.
/// </summary>
public class ConstructionChangeEventArgs : EventArgs
{
    public ConstructionChangeEventArgs(ConstructionChangeEventAction action, IGameEntity context, Construction construction)
    {
        this.Action = action;
        this.Context = context;
        this.Construction = construction;
    }

    public ConstructionChangeEventAction Action { get; private set; }

    public IGameEntity Context { get; private set; }

    public Construction Construction { get; private set; }
}
#endregion

/// <summary>
/// Flag names kept as shared StaticString values.
/// </summary>
public static class ConstructionFlags
{
    public static StaticString Affinity = "Affinity";
    public static StaticString Disable = "Disable";
    public static StaticString Discard = "Discard";
    public static StaticString InstantCost = "InstantCost";
    public static StaticString Prerequisite = "Prerequisite";
    public static StaticString Technology = "Technology";
    public static StaticString AIEconomicRatio = "AIEconomicRatio";
    public static StaticString AIColossusPrerequisite = "AIColossusPrerequisite";
    public static StaticString DiplomaticTradable = "DiplomaticTradable";
    public static StaticString DiplomaticTradableForEmpireWhichReceives = "DiplomaticTradableForEmpireWhichReceives";
    public static StaticString DiplomaticTradableForEmpireWhichProvides = "DiplomaticTradableForEmpireWhichProvides";
}
