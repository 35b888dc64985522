/*
 * Keeps the game's pillars in a dictionary keyed by GUID and answers placement, range and effect
 * queries about them. AddPillar and ReadXml create pillars and pass them through Register, which
 * also mirrors them into the shared game entity repository and raises PillarRepositoryChange.
 * OnBeginTurn ages the pillars and unregisters the expired ones. Ignite builds a table from pillar
 * definition name to resolved world effect definitions, and the range and effect queries read it.
 * BindServices must finish before these run, since the queries and turn logic use the services it
 * binds.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public class PillarManager : GameAncillary, IPillarRepositoryService, IPillarService, IRepositoryService<Pillar>, IXmlSerializable
{
    private IGameEntityRepositoryService gameEntityRepositoryService;
    private IVisibilityService visibilityService;
    private ITerraformDeviceService terraformDeviceService;
    private IWorldPositionSimulationEvaluatorService worldPositionSimulationEvaluatorService;
    private IEventService eventService;
    private EventHandler<PillarRepositoryChangeEventArgs> pillarRepositoryChange;
    /// <summary>
    /// Pillars keyed by their GUID as ulong. Register uses Add, so a second pillar with the same
    /// GUID throws ArgumentException.
    /// </summary>
    private Dictionary<ulong, Pillar> pillars = new Dictionary<ulong, Pillar>();
    /// <summary>
    /// Maps a pillar definition name to its world effect definitions, in the order of its
    /// references. RetrieveWorldEffectDefinitions fills it and stores an empty array for a
    /// definition without references.
    /// </summary>
    private Dictionary<StaticString, WorldEffectDefinition[]> pillarsWorldEffectDefinition = new Dictionary<StaticString, WorldEffectDefinition[]>();

    public event EventHandler<PillarRepositoryChangeEventArgs> PillarRepositoryChange
    {
        // Synchronized locks on this instance, so concurrent subscribe and unsubscribe calls do
        // not lose handlers.
        [MethodImpl(MethodImplOptions.Synchronized)]
        add => 
            this.pillarRepositoryChange += value;
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove => 
            this.pillarRepositoryChange -= value;
    }

    /// <summary>
    /// Lazily yields the pillars whose empire index matches. The dictionary is read as the caller
    /// enumerates, so registering or unregistering during that enumeration makes the next step
    /// throw.
    /// </summary>
    IEnumerable<Pillar> IPillarRepositoryService.AsEnumerable(int empireIndex)
    {
        foreach (Pillar pillar in this.pillars.Values)
        {
            if (pillar.Empire.Index == empireIndex)
            {
                yield return pillar;
            }
        }
    }

    /// <summary>
    /// The non-generic enumerator yields KeyValuePair&lt;ulong, Pillar&gt; entries, while the
    /// generic one below yields only the Pillar values.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator() => 
        this.pillars.GetEnumerator();

    IEnumerator<Pillar> IEnumerable<Pillar>.GetEnumerator()
    {
        Dictionary<ulong, Pillar>.ValueCollection.Enumerator enumerator = this.pillars.Values.GetEnumerator();
        while (enumerator.MoveNext())
        {
            yield return enumerator.Current;
        }
    }

    /// <summary>
    /// Order matters: the pillar is registered first, then the empire's pillar count property is
    /// raised by one, the pillar is activated and the empire refreshed, and only then is the
    /// pillar's region flagged for re-evaluation. A duplicate GUID makes Register throw before any
    /// empire state changes.
    /// </summary>
    void IPillarService.AddPillar(GameEntityGUID guid, PillarDefinition pillarDefinition, WorldPosition position, Empire empire)
    {
        Pillar pillar = new Pillar(empire.Index, guid, position, pillarDefinition, this);
        // Starting lifetime comes from the definition evaluated for this empire; WriteXml saves it
        // and ReadXml restores it.
        pillar.RemainingTime = pillarDefinition.GetDuration(empire);
        this.Register(pillar);
        // Reads the current value and writes it plus one as the base value, e.g. 2 becomes 3.
        // OnBeginTurn writes it minus one when the pillar expires.
        float pillarCount = empire.GetPropertyValue(pillarDefinition.PillarCountSimulationPropertyName);
        empire.SetPropertyBaseValue(pillarDefinition.PillarCountSimulationPropertyName, pillarCount + 1f);
        pillar.Activate();
        empire.Refresh(false);
        this.worldPositionSimulationEvaluatorService.SetSomethingChangedOnRegion(WorldPositionningService.GetRegionIndex(pillar.WorldPosition));
    }

    /// <summary>
    /// Builds a new list with one entry per pillar, so two pillars on one position give two equal
    /// entries.
    /// </summary>
    ICollection<WorldPosition> IPillarService.GetPositionsOccupiedByPillars()
    {
        List<WorldPosition> list = new List<WorldPosition>();
        foreach (Pillar pillar in this.pillars.Values)
        {
            list.Add(pillar.WorldPosition);
        }
        return list;
    }

    /// <summary>
    /// Linear scan over all pillars, stopping at the first one on the same position.
    /// </summary>
    bool IPillarService.IsPositionOccupiedByAPillar(WorldPosition position)
    {
        foreach (Pillar pillar in this.pillars.Values)
        {
            if (pillar.WorldPosition == position)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Rejects an invalid position. When the positioning service is bound, it also rejects a
    /// position the empire cannot see, one that is not constructible under the district-extension
    /// rule, one holding a non-exploitation district of the region's city, and one where that
    /// city's queue has a pending district improvement or solitary-tagged unit. Without the
    /// positioning service, every valid position passes.
    /// </summary>
    bool IPillarService.IsPositionValidForPillar(Cyrotor.Unity.Game.Empire empire, WorldPosition pillarPosition)
    {
        if (!pillarPosition.IsValid)
        {
            return false;
        }
        if (this.WorldPositionningService != null)
        {
            if (!this.visibilityService.IsWorldPositionVisibleFor(pillarPosition, empire as Empire))
            {
                return false;
            }
            if (!this.WorldPositionningService.IsConstructible(pillarPosition, WorldPositionning.PreventsDistrictTypeExtensionConstruction, 0))
            {
                return false;
            }
            Region region = this.WorldPositionningService.GetRegion(pillarPosition);
            // Regions without a city skip the district and queue checks.
            if ((region != null) && (region.City != null))
            {
                int index = 0;
                // Walks the city's districts; once the index passes the last one, the construction
                // queue check runs and the loop ends. Example: if the second district is a
                // non-exploitation district on the pillar position, the second step returns false;
                // an Exploitation district on that position is ignored.
                while (true)
                {
                    if (index >= region.City.Districts.Count)
                    {
                        // The queue comes from the city owner's industry agency, not from the
                        // empire asking for the pillar.
                        DepartmentOfIndustry departmentOfIndustry = region.City.Empire.GetAgency<DepartmentOfIndustry>();
                        ConstructionQueue constructionQueue = departmentOfIndustry.GetConstructionQueue(region.City);
                        // A city with no queue ends with the position accepted.
                        if (constructionQueue != null)
                        {
                            for (int i = 0; i < constructionQueue.PendingConstructions.Count; i++)
                            {
                                if (constructionQueue.PendingConstructions[i].WorldPosition == pillarPosition)
                                {
                                    // Only pending entries on the same position count, and other
                                    // constructible kinds there do not block the pillar.
                                    if (constructionQueue.PendingConstructions[i].ConstructibleElement is DistrictImprovementDefinition)
                                    {
                                        return false;
                                    }
                                    if ((constructionQueue.PendingConstructions[i].ConstructibleElement is UnitDesign) && (constructionQueue.PendingConstructions[i].ConstructibleElement as UnitDesign).Tags.Contains(DownloadableContent9.TagSolitary))
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                        break;
                    }
                    if (region.City.Districts[index].Type != DistrictType.Exploitation)
                    {
                        if (!(region.City.Districts[index].WorldPosition == pillarPosition))
                        {
                            index++;
                            continue;
                        }
                        return false;
                    }
                    index++;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Returns the largest Range among the definition's world effects whose prerequisites the
    /// empire meets. It returns 0 for an unknown name or when none qualify. Example: ranges 1, 3
    /// and 2, where the 3 fails its prerequisites, give 2.
    /// </summary>
    int IPillarService.GetActiveRange(StaticString pillarDefinitionName, Empire empire)
    {
        int activeRange = 0;
        if (this.pillarsWorldEffectDefinition.ContainsKey(pillarDefinitionName))
        {
            foreach (WorldEffectDefinition worldEffectDefinition in this.pillarsWorldEffectDefinition[pillarDefinitionName])
            {
                if (worldEffectDefinition.CheckPrerequisites(empire) && (worldEffectDefinition.Range > activeRange))
                {
                    activeRange = worldEffectDefinition.Range;
                }
            }
        }
        return activeRange;
    }

    /// <summary>
    /// Lazy: prerequisites are checked as the caller enumerates, so the result reflects the
    /// empire's state at that time. An unknown name yields nothing.
    /// </summary>
    IEnumerable<WorldEffectDefinition> IPillarService.GetActiveWorldEffectDefinitions(StaticString pillarDefinitionName, Empire empire)
    {
        if (this.pillarsWorldEffectDefinition.ContainsKey(pillarDefinitionName))
        {
            foreach (WorldEffectDefinition worldEffectDefinition in this.pillarsWorldEffectDefinition[pillarDefinitionName])
            {
                if (worldEffectDefinition.CheckPrerequisites(empire))
                {
                    yield return worldEffectDefinition;
                }
            }
        }
    }

    public int Count =>
        this.pillars.Count;

    /// <summary>
    /// Looks up by the GUID's ulong value; an unknown GUID throws KeyNotFoundException from the
    /// dictionary.
    /// </summary>
    public IGameEntity this[GameEntityGUID guid] =>
        this.pillars[guid];

    public bool Contains(GameEntityGUID guid) => 
        this.pillars.ContainsKey(guid);

    public IEnumerator<KeyValuePair<ulong, Pillar>> GetEnumerator() => 
        this.pillars.GetEnumerator();

    /// <summary>
    /// Adds the pillar locally, raises the Add change and then registers it in the shared game
    /// entity repository. On a duplicate GUID the dictionary Add throws before either the event or
    /// the shared registration.
    /// </summary>
    public void Register(Pillar pillar)
    {
        if (pillar == null)
        {
            throw new ArgumentNullException("pillar");
        }
        this.pillars.Add(pillar.GUID, pillar);
        this.OnpillarRepositoryChange(PillarRepositoryChangeAction.Add, pillar.GUID);
        this.gameEntityRepositoryService.Register(pillar);
    }

    public bool TryGetValue(GameEntityGUID guid, out Pillar gameEntity) => 
        this.pillars.TryGetValue(guid, out gameEntity);

    public void Unregister(Pillar pillar)
    {
        if (pillar == null)
        {
            throw new ArgumentNullException("pillar");
        }
        this.Unregister(pillar.GUID);
    }

    public void Unregister(IGameEntity gameEntity)
    {
        if (gameEntity == null)
        {
            throw new ArgumentNullException("gameEntity");
        }
        this.Unregister(gameEntity.GUID);
    }

    /// <summary>
    /// The Remove event is raised only when the GUID was present locally, but the shared game
    /// entity repository is asked to unregister it in every case.
    /// </summary>
    public void Unregister(GameEntityGUID guid)
    {
        if (this.pillars.Remove(guid))
        {
            this.OnpillarRepositoryChange(PillarRepositoryChangeAction.Remove, guid);
        }
        this.gameEntityRepositoryService.Unregister(guid);
    }

    /// <summary>
    /// Subscribers run synchronously on the calling thread before Register or Unregister continues.
    /// </summary>
    private void OnpillarRepositoryChange(PillarRepositoryChangeAction action, ulong gameEntityGuid)
    {
        if (this.pillarRepositoryChange != null)
        {
            this.pillarRepositoryChange(this, new PillarRepositoryChangeEventArgs(action, gameEntityGuid));
        }
    }

    private System.Xml.Serialization.XmlSerializer XmlSerializer { get; set; }

    /// <summary>
    /// Expects the reader on the manager's element. Its TurnWhenLastBegun attribute is read first,
    /// then the Pillars element with its Count and one Pillar element per pillar, mirroring
    /// WriteXml.
    /// </summary>
    public virtual void ReadXml(XmlReader reader)
    {
        IDatabase<PillarDefinition> database = Databases.GetDatabase<PillarDefinition>(false);
        this.TurnWhenLastBegun = reader.GetAttribute<int>("TurnWhenLastBegun");
        reader.ReadStartElement();
        int pillarCount = reader.GetAttribute<int>("Count");
        reader.ReadStartElement("Pillars");
        // Loops Count times, so Count must equal the number of Pillar elements present.
        for (int i = 0; i < pillarCount; i++)
        {
            int empireIndex = reader.GetAttribute<int>("EmpireIndex");
            GameEntityGUID pillarGUID = (GameEntityGUID) reader.GetAttribute<ulong>("GUID");
            WorldPosition position = new WorldPosition();
            position.Row = reader.GetAttribute<short>("Row");
            position.Column = reader.GetAttribute<short>("Column");
            string pillarDefinitionName = reader.GetAttribute("PillarDefinitionName");
            PillarDefinition pillarDefinition = null;
            // A pillar whose definition name is not in the database is skipped, but its element is
            // still consumed below so the reader stays aligned with the next Pillar. Unlike
            // AddPillar, this path neither activates the pillar nor changes the empire's pillar
            // count property.
            if (database.TryGetValue(pillarDefinitionName, out pillarDefinition))
            {
                Pillar pillar = new Pillar(empireIndex, pillarGUID, position, pillarDefinition, this);
                pillar.RemainingTime = reader.GetAttribute<float>(("RemainingTime"));
                this.Register(pillar);
            }
            // Attributes are read while the reader sits on the Pillar start tag; these two calls
            // then step past the element.
            reader.ReadStartElement("Pillar");
            reader.ReadEndElement("Pillar");
        }
        reader.ReadEndElement("Pillars");
    }

    /// <summary>
    /// Writes attributes on the element the caller opened, then a Pillars child with a Count and
    /// one attribute-only Pillar element per pillar. ReadXml expects exactly this layout.
    /// </summary>
    public virtual void WriteXml(XmlWriter writer)
    {
        // GetType gives the runtime type, so a subclass records its own name.
        writer.WriteAttributeString("AssemblyQualifiedName", base.GetType().AssemblyQualifiedName);
        writer.WriteAttributeString<int>("TurnWhenLastBegun", this.TurnWhenLastBegun);
        writer.WriteStartElement("Pillars");
        writer.WriteAttributeString<int>("Count", this.pillars.Values.Count);
        using (Dictionary<ulong, Pillar>.ValueCollection.Enumerator enumerator = this.pillars.Values.GetEnumerator())
        {
            Pillar pillar;
            while (enumerator.MoveNext())
            {
                pillar = enumerator.Current;
                writer.WriteStartElement("Pillar");
                writer.WriteAttributeString<int>("EmpireIndex", pillar.Empire.Index);
                writer.WriteAttributeString<ulong>("GUID", pillar.GUID);
                writer.WriteAttributeString<short>("Row", pillar.WorldPosition.Row);
                writer.WriteAttributeString<short>("Column", pillar.WorldPosition.Column);
                writer.WriteAttributeString<float>("RemainingTime", pillar.RemainingTime);
                // ReadXml looks this name up in the PillarDefinition database.
                writer.WriteAttributeString("PillarDefinitionName", pillar.PillarDefinition.XmlSerializableName);
                writer.WriteEndElement();
            }
        }
        writer.WriteEndElement();
    }

    public IWorldPositionningService WorldPositionningService { get; private set; }

    public IWorldEffectService WorldEffectService { get; private set; }

    private int TurnWhenLastBegun { get; set; }

    /// <summary>
    /// Each binding is yielded in turn, and the manager publishes itself as IPillarService and
    /// IPillarRepositoryService only after all five services are bound. The event service comes
    /// from the global Services locator rather than the container.
    /// </summary>
    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        yield return base.BindServices(serviceContainer);
        yield return base.BindService<IVisibilityService>(serviceContainer, delegate (IVisibilityService service) {
            this.visibilityService = service;
        });
        yield return base.BindService<IGameEntityRepositoryService>(serviceContainer, delegate (IGameEntityRepositoryService service) {
            this.gameEntityRepositoryService = service;
        });
        yield return base.BindService<IWorldPositionSimulationEvaluatorService>(serviceContainer, delegate (IWorldPositionSimulationEvaluatorService service) {
            this.worldPositionSimulationEvaluatorService = service;
        });
        yield return base.BindService<IWorldPositionningService>(serviceContainer, delegate (IWorldPositionningService service) {
            this.WorldPositionningService = service;
        });
        yield return base.BindService<IWorldEffectService>(serviceContainer, delegate (IWorldEffectService service) {
            this.WorldEffectService = service;
        });
        serviceContainer.AddService<IPillarService>(this);
        serviceContainer.AddService<IPillarRepositoryService>(this);
        this.eventService = Services.GetService<IEventService>();
    }

    /// <summary>
    /// Runs after binding and builds the definition-to-effects table that GetActiveRange and
    /// GetActiveWorldEffectDefinitions read.
    /// </summary>
    public override IEnumerator Ignite(IServiceContainer serviceContainer)
    {
        yield return base.Ignite(serviceContainer);
        this.RetrieveWorldEffectDefinitions();
    }

    /// <summary>
    /// The terraform device service comes from the loaded game's own services, so it is available
    /// only after LoadGame.
    /// </summary>
    public override IEnumerator LoadGame(Game game)
    {
        yield return base.LoadGame(game);
        this.terraformDeviceService = this.Game.Services.GetService<ITerraformDeviceService>();
        Diagnostics.Assert(this.terraformDeviceService != null);
    }

    /// <summary>
    /// The turn guard makes repeat calls within one turn do nothing. Example: Turn 7 with
    /// TurnWhenLastBegun 7 is a no-op, while Turn 8 processes and stores 8.
    /// </summary>
    public void OnBeginTurn()
    {
        if (this.Game.Turn > this.TurnWhenLastBegun)
        {
            this.TurnWhenLastBegun = this.Game.Turn;
            // Expired pillars are collected first and unregistered in a second loop, because
            // removing from the dictionary while enumerating its values would throw.
            List<Pillar> expiredPillars = new List<Pillar>();
            List<short> changedRegionIndices = new List<short>();
            foreach (Pillar pillar in this.pillars.Values)
            {
                pillar.OnBeginTurn();
                if (pillar.IsExpired())
                {
                    expiredPillars.Add(pillar);
                    // Regions are gathered without duplicates, so each changed region is flagged
                    // once, after all removals.
                    short regionIndex = WorldPositionningService.GetRegionIndex(pillar.WorldPosition);
                    if (!changedRegionIndices.Contains(regionIndex))
                    {
                        changedRegionIndices.Add(regionIndex);
                    }
                }
            }
            for (int i = 0; i < expiredPillars.Count; i++)
            {
                Pillar expiredPillar = expiredPillars[i];
                StaticString hiddenTag = new StaticString("Hidden");
                // Rechecked before acting. Each expired pillar lowers its empire's pillar count
                // property by one, e.g. 3 to a base value of 2, and the empire is refreshed before
                // the pillar is unregistered.
                if (expiredPillar.IsExpired())
                {
                    float pillarCount = expiredPillar.Empire.GetPropertyValue(expiredPillar.PillarDefinition.PillarCountSimulationPropertyName);
                    expiredPillar.Empire.SetPropertyBaseValue(expiredPillar.PillarDefinition.PillarCountSimulationPropertyName, pillarCount - 1f);
                    expiredPillar.Empire.Refresh(false);
                    // Only pillars in the read-only category without the Hidden tag raise an
                    // EventPillarEnded notification.
                    if ((expiredPillar.PillarDefinition.Category == PillarDefinition.ReadOnlyCategory) && !expiredPillar.PillarDefinition.Tags.Contains(hiddenTag))
                    {
                        this.eventService.Notify(new EventPillarEnded(expiredPillar.Empire, expiredPillar.WorldPosition, expiredPillar.PillarDefinition.Name));
                    }
                    this.Unregister(expiredPillar.GUID);
                }
            }
            for (int j = 0; j < changedRegionIndices.Count; j++)
            {
                this.worldPositionSimulationEvaluatorService.SetSomethingChangedOnRegion(changedRegionIndices[j]);
            }
        }
    }

    /// <summary>
    /// RetrieveWorldEffectDefinitions fills the effect table with Add, which throws on a name
    /// already present, so the table is emptied here along with the pillars.
    /// </summary>
    protected override void Releasing()
    {
        base.Releasing();
        this.pillars.Clear();
        this.pillarsWorldEffectDefinition.Clear();
        this.WorldPositionningService = null;
        this.worldPositionSimulationEvaluatorService = null;
        this.gameEntityRepositoryService = null;
    }

    /// <summary>
    /// Resolves each pillar definition's world effect references by name into an array kept in
    /// pillarsWorldEffectDefinition. If one reference is missing, the error is logged and the whole
    /// method returns. That definition, and every one not yet reached, then stays out of the table,
    /// and the queries treat them as having no effects.
    /// </summary>
    protected void RetrieveWorldEffectDefinitions()
    {
        IDatabase<PillarDefinition> database = Databases.GetDatabase<PillarDefinition>(false);
        if (database == null)
        {
            Diagnostics.LogError("Cannot retrieve the pillarDefinition database.");
        }
        else
        {
            WorldEffectDefinition[] worldEffectDefinitions = null;
            foreach (PillarDefinition pillarDefinition in database.GetValues())
            {
                if (pillarDefinition.WorldEffectDefinitionReferences != null)
                {
                    WorldEffectDefinition worldEffectDefinition;
                    // The array matches the references in length and order, so each index lines up
                    // with the definition's references.
                    worldEffectDefinitions = new WorldEffectDefinition[pillarDefinition.WorldEffectDefinitionReferences.Length];
                    IDatabase<WorldEffectDefinition> worldEffectDatabase = Databases.GetDatabase<WorldEffectDefinition>(false);
                    Diagnostics.Assert(worldEffectDatabase != null);
                    int index = 0;
                    while (true)
                    {
                        if (index >= pillarDefinition.WorldEffectDefinitionReferences.Length)
                        {
                            break;
                        }
                        if (!worldEffectDatabase.TryGetValue(pillarDefinition.WorldEffectDefinitionReferences[index].Name, out worldEffectDefinition))
                        {
                            Diagnostics.LogError("Wasn't able to find worldEffectDefinition '{0}'", new object[] { pillarDefinition.WorldEffectDefinitionReferences[index].Name });
                            return;
                        }
                        worldEffectDefinitions[index] = worldEffectDefinition;
                        index++;
                    }
                }
                else
                {
                    worldEffectDefinitions = new WorldEffectDefinition[0];
                }
                this.pillarsWorldEffectDefinition.Add(pillarDefinition.Name, worldEffectDefinitions);
            }
        }
    }
}
