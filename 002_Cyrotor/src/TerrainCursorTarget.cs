/// <summary>
/// Marks a terrain cell that carries an anomaly. Start converts the object's transform position to
/// a world position, looks up the anomaly type there and removes this component when the anomaly
/// mapping database is empty or the anomaly has no name; otherwise it sets up the tooltip and keeps
/// the matching mapping. GetDescriptors then yields that mapping's simulation descriptors for the
/// interior simulation layer. Highlighting adds a district mouse-cursor key. Selecting the target
/// switches to the district cursor, but only when the district belongs to the active player's
/// empire; until Start finishes, GetDescriptors yields nothing.
/// </summary>
public class TerrainCursorTarget : CursorTarget, IWorldPositionable, ICategoryProvider, IDescriptorEffectProvider
{
    /// <summary>
    /// Stays null until Start gets through both early removals; GetDescriptors checks it first, so
    /// it yields nothing before then.
    /// </summary>
    private AnomalyTypeMapping anomalyTypeMapping;
    /// <summary>
    /// Start sets this before the mapping, so whenever the mapping is non-null this database is
    /// already set.
    /// </summary>
    private Cyrotor.Unity.Framework.IDatabase<Cyrotor.Unity.Simulation.SimulationDescriptor> simulationDescriptorDatabase;
    public Cyrotor.StaticString DefaultClass
    {
        get
        {
            return CityImprovementDefinition.ReadOnlyDefaultClass;
        }
    }
    public Cyrotor.StaticString Category
    {
        get
        {
            return AnomalyTypeMapping.ReadOnlyCategory;
        }
    }
    public Cyrotor.StaticString SubCategory
    {
        get
        {
            return Cyrotor.StaticString.Empty;
        }
    }
    public WorldPosition WorldPosition { get; set; }
    public System.Collections.Generic.IEnumerable<Cyrotor.Unity.Simulation.SimulationDescriptor> GetDescriptors()
    {
        if (this.anomalyTypeMapping == null)
        {
            yield break;
        }
        for (int index = 0; index < this.anomalyTypeMapping.Layers.Length; ++index)
        {
            // A layer is used only when both its name and its type match the interior simulation
            // layer; any other layer is skipped.
            if (this.anomalyTypeMapping.Layers[index].Name != DepartmentOfTheInterior.SimulationLayerName)
            {
                continue;
            }
            if (this.anomalyTypeMapping.Layers[index].Type != DepartmentOfTheInterior.SimulationLayerType)
            {
                continue;
            }
            int descriptorIndex = 0;
            // Each sample value is a descriptor key. A missing key is logged and skipped, and the
            // loop goes on: for samples A and B where only A exists, A is yielded and a warning
            // names B.
            while (descriptorIndex < this.anomalyTypeMapping.Layers[index].Samples.Length)
            {
                Cyrotor.Unity.Simulation.SimulationDescriptor descriptor;
                if (this.simulationDescriptorDatabase.TryGetValue(this.anomalyTypeMapping.Layers[index].Samples[descriptorIndex].Value, out descriptor))
                {
                    yield return descriptor;
                }
                else
                {
                    Cyrotor.Diagnostics.LogWarning("Unable to retrieve the '{0}' descriptor from the database.", new object[] { this.anomalyTypeMapping.Layers[index].Samples[descriptorIndex].Value });
                }
                descriptorIndex++;
            }
        }
    }
    protected override void OnHighlightChanged(bool previouslyHighlighted, bool highlighted)
    {
        if (highlighted)
        {
            // Passes the world position resolved in Start, so a highlight before Start finishes
            // uses the default position.
            DistrictWorldCursorTarget.AddMouseCursorKeyForDistrictHighlightIFN(this, this.WorldPosition);
        }
        else
        {
            // Removes whatever mouse key this target added earlier, which keeps highlight and
            // unhighlight in balance.
            base.RemoveMouseKeyAdded();
        }
        base.OnHighlightChanged(previouslyHighlighted, highlighted);
    }
    protected override void OnSelectionChanged(bool previouslySelected, bool selected)
    {
        // Each service, the game, the district and the cursor service is checked in turn; if any
        // is missing, the cursor is left as it is, with no error.
        if (selected)
        {
            Cyrotor.Unity.Game.IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
            if (gameService != null && gameService.Game != null)
            {
                IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
                if (worldPositionningService != null)
                {
                    District district = worldPositionningService.GetDistrict(this.WorldPosition);
                    if (district != null)
                    {
                        IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
                        if (playerControllerRepositoryService != null)
                        {
                            Cyrotor.Diagnostics.Assert(playerControllerRepositoryService.ActivePlayerController != null);
                            Cyrotor.Diagnostics.Assert(playerControllerRepositoryService.ActivePlayerController.Empire != null);
                            // Only a district owned by the active player's empire opens the
                            // district cursor; other districts fall through to the base call.
                            if (playerControllerRepositoryService.ActivePlayerController.Empire.Index == district.Empire.Index)
                            {
                                Cyrotor.Unity.View.ICursorService cursorService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.View.ICursorService>();
                                if (cursorService != null)
                                {
                                    // The district cursor is given this target, the district and
                                    // the district's city, in that order.
                                    cursorService.ChangeCursor(typeof(DistrictWorldCursor), new object[] { this, district, district.City });
                                }
                            }
                        }
                    }
                }
            }
        }
        // Deselection reaches only the base handler; the cursor is not changed back here.
        base.OnSelectionChanged(previouslySelected, selected);
    }
    protected override System.Collections.IEnumerator Start()
    {
        // The base start-up runs to completion before any of this target's own set-up.
        yield return base.Start();
        Cyrotor.Unity.View.IViewService viewService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.View.IViewService>();
        Cyrotor.Diagnostics.Assert(viewService != null);
        Cyrotor.Unity.Game.IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
        Cyrotor.Diagnostics.Assert(gameService != null);
        WorldView worldView = viewService.CurrentView as WorldView;
        Cyrotor.Diagnostics.Assert(worldView != null);
        IGlobalPositionningService globalPositionningService = worldView.CurrentWorldViewTechnique.Services.GetService<IGlobalPositionningService>();
        // The current world view technique's positioning service turns the scene position into a
        // grid position, which the rest of Start and the highlight and selection code rely on.
        this.WorldPosition = globalPositionningService.GetWorldPosition(base.transform.position);
        Cyrotor.Diagnostics.Assert(this.WorldPosition.IsValid);
        Cyrotor.Unity.Framework.IDatabase<AnomalyTypeMapping> anomalyTypeMappingDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<AnomalyTypeMapping>(true);
        // With no anomaly mappings loaded there is nothing to describe, so the component removes
        // itself and stops.
        if (anomalyTypeMappingDatabase.GetValues().Length == 0)
        {
            this.Destroy();
            yield break;
        }
        this.simulationDescriptorDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<Cyrotor.Unity.Simulation.SimulationDescriptor>(false);
        IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
        Cyrotor.Diagnostics.Assert(worldPositionningService != null);
        // The byte anomaly type is mapped to a name; an empty or null name means the cell has no
        // usable anomaly, and the component removes itself.
        byte anomalyType = worldPositionningService.GetAnomalyType(this.WorldPosition);
        Cyrotor.StaticString anomalyName = worldPositionningService.GetAnomalyTypeMappingName(anomalyType);
        if (Cyrotor.StaticString.IsNullOrEmpty(anomalyName))
        {
            this.Destroy();
            yield break;
        }
        this.EditableTooltipClass = "SpecialTerrain";
        // The tooltip shows the anomaly name and takes this target as its context, so the tooltip
        // can call GetDescriptors.
        this.EditableTooltipContent = anomalyName;
        this.EditableTooltipContext = this;
        // Set last, after every early exit, so GetDescriptors only sees a mapping once the tooltip
        // is also set up.
        this.anomalyTypeMapping = anomalyTypeMappingDatabase.GetValue(anomalyName);
    }
    private void Destroy()
    {
        // DestroyImmediate removes this component at once, not in a later frame; the game object
        // itself stays.
        UnityEngine.Object.DestroyImmediate(this);
    }
}
