/*
 * Shows a point of interest on the world map as a Unity object. On ignition it attaches itself to
 * the world patch at the cell's terrain altitude and builds four pieces: a base mesh, a type model
 * that depends on whether the point has an improvement, an icon and an optional effect object. It
 * then sets the cursor tooltip. Whether these pieces are shown follows
 * isBasicPointOfInterestVisible, which UpdatePointOfInterestVisibility recomputes when the point's
 * descriptors, the active player or that player's research change. Release must run before
 * destruction, because OnDestroy asserts that every reference was cleared.
 */
using System;
using System.Collections;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Presentation;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

/// <summary>
/// Culling support is minimal: Visible is a plain stored flag, PrepareForCulling reports ready
/// unconditionally, and Transform forwards to the base Transform.
/// </summary>
public class WorldPointOfInterest : WorldEntity, IWorldEntityWithCulling, IWorldEntityWithInterfaceConstraintCulling
{
    /// <summary>
    /// Instancing cap for the base mesh, and the fallback cap for the type model when
    /// POITypeMaxInstancingCount is not positive.
    /// </summary>
    public int MaxInstancingCount;

    /// <summary>
    /// -1 means "use MaxInstancingCount", 0 forces the non-instanced CombinesMeshIFP path, and a
    /// positive value overrides the cap for the type model. Example: MaxInstancingCount 64 with -1
    /// gives a cap of 64, while 0 here always skips instancing.
    /// </summary>
    public int POITypeMaxInstancingCount = -1;

    /// <summary>
    /// When true, the type model plays the apparition animation on creation, if visible, and the
    /// vanishing animation on destruction.
    /// </summary>
    public bool POITypeAutoGOTEffect;

    public float GOTEffectApparitionDuration = 3f;

    public float GOTEffectVanishingDuration = 1f;

    protected InterpreterContext interpreterContext;

    protected GameObject pointOfInterestFxObject;

    protected GameObject pointOfInterestFxPrefab;

    private GameObject pointOfInterestTypeObject;

    private GameObject pointOfInterestTypePrefab;

    private GameObject pointOfInterestIconObject;

    /// <summary>
    /// Starts false, so every piece is built hidden until UpdatePointOfInterestVisibility first
    /// decides otherwise.
    /// </summary>
    private bool isBasicPointOfInterestVisible;

    /// <summary>
    /// Makes the one-second apparition animation in ShowBasicPointOfInterest play only the first
    /// time the point is shown.
    /// </summary>
    private bool apparitionAnimationDone;

    /// <summary>
    /// Holds the base mesh and its circular and winter protections. The type model and the icon
    /// each keep their own content below, so each can be cleared on its own.
    /// </summary>
    private WorldEntityHelper.WorldEntityHelperContent worldEntityHelperContent;

    private WorldEntityHelper.WorldEntityHelperContent worldEntityHelperContentPOIType;

    private WorldEntityHelper.WorldEntityHelperContent worldEntityHelperContentIcon;

    private DepartmentOfScience departmentOfScience;

    /// <summary>
    /// Half a unit above the entity's world position.
    /// </summary>
    public Vector3 AnchorPosition => base.transform.position + 0.5f * Vector3.up;

    bool IWorldEntityWithCulling.Visible { get; set; }

    bool IWorldEntityWithCulling.PrepareForCulling()
    {
        return true;
    }

    public PointOfInterest PointOfInterest { get; private set; }

    /// <summary>
    /// Read from the point of interest, so it is only usable between a successful Ignite and
    /// Release.
    /// </summary>
    public override WorldPosition WorldPosition => PointOfInterest.WorldPosition;

    public IPlayerControllerRepositoryService PlayerControllerRepositoryService { get; private set; }

    protected IGlobalPositionningService GlobalPositionningService { get; private set; }

    protected IWorldEntityMappingService WorldEntityMappingService { get; private set; }

    public override IEnumerator Ignite(IGameEntity gameEntity, Cyrotor.Unity.Framework.IServiceProvider serviceProvider)
    {
        // The base entity is ignited first; the rest of the setup runs after it completes.
        yield return base.Ignite(gameEntity, serviceProvider);
        PointOfInterest = (gameEntity as PointOfInterest);
        // Any entity that is not a PointOfInterest is rejected before subscribing to anything.
        if (PointOfInterest == null)
        {
            throw new InvalidOperationException("The game entity is not a point of interest.");
        }
        GlobalPositionningService = serviceProvider.GetService<IGlobalPositionningService>();
        WorldEntityMappingService = serviceProvider.GetService<IWorldEntityMappingService>();
        IGameService gameService = Services.GetService<IGameService>();
        // The player controller repository comes from the running game's services, not from the
        // serviceProvider passed in.
        PlayerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
        PlayerControllerRepositoryService.ActivePlayerControllerChange += PlayerControllerRepositoryService_ActivePlayerControllerChange;
        // With no active player yet, no research department is tracked; the controller-change
        // handler picks one up later.
        if (PlayerControllerRepositoryService.ActivePlayerController != null)
        {
            departmentOfScience = PlayerControllerRepositoryService.ActivePlayerController.Empire.GetAgency<DepartmentOfScience>();
            departmentOfScience.TechnologyUnlocked += DepartmentOfScience_TechnologyUnlocked;
        }
        // The entity is parented to its patch and positioned relative to the patch origin, with y
        // taken from terrain altitude. Example: cell at absolute (30,0,20), patch origin
        // (24,0,16), altitude 1.5 gives local position (6,1.5,4).
        WorldPatch parent = GlobalPositionningService.GetWorldPatch(WorldPosition);
        base.transform.parent = parent.RootedTransform;
        WorldPosition worldPosition = PointOfInterest.WorldPosition;
        Vector3 globalPosition2D = AbstractGlobalPositionning.GetAbsoluteWorldPosition2D(worldPosition.Row, PointOfInterest.WorldPosition.Column);
        Vector3 offsetFromPatch2D = globalPosition2D - parent.AbsoluteWorldPosition2D;
        float altitude = GlobalPositionningService.GetAltitudeFromAbsoluteWorldPosition(globalPosition2D);
        Vector3 offsetFromPatch3D = new Vector3(offsetFromPatch2D.x, altitude, offsetFromPatch2D.z);
        base.transform.localPosition = offsetFromPatch3D;
        PointOfInterest.DescriptorCollectionChanged += PointOfInterest_DescriptorCollectionChanged;
        PointOfInterest.OnUntappedDustDepositsChange += PointOfInterest_OnUntappedDustDepositsChange;
        string instanciateIdName = (string)PointOfInterest.PointOfInterestDefinition.PointOfInterestTemplateName;
        worldEntityHelperContent = new WorldEntityHelper.WorldEntityHelperContent();
        // On first ignition the flag is still false, so the base mesh starts hidden.
        worldEntityHelperContent.SetVisible(isBasicPointOfInterestVisible);
        // The base mesh is keyed by the template name and capped by MaxInstancingCount.
        WorldEntityHelper.CombinesMeshOrInstanciateIFP(instanciateIdName, this, PointOfInterest.WorldPosition, MaxInstancingCount, PrimitiveLayerMask.POI, PrimitiveLayerMask.POIFx, worldEntityHelperContent);
        WorldEntityHelper.AddCircularProtection(this, PointOfInterest.WorldPosition, 0.5f, worldEntityHelperContent);
        WorldEntityHelper.AddWinterProtection(this, PointOfInterest.WorldPosition, worldEntityHelperContent);
        // The type model must be built first because it runs UpdatePointOfInterestVisibility. The
        // icon and FX then read the settled flag for their initial visibility.
        CreateOrRegeneratePointOfInterestTypeIFN();
        CreatePointOfInterestIcon();
        CreateOrRegeneratePointOfInterestFXTypeIFN();
        UpdateTooltipContent();
    }

    public override void Release()
    {
        // PointOfInterest is null when Ignite threw on a wrong entity type, so unsubscribing is
        // guarded.
        if (PointOfInterest != null)
        {
            PointOfInterest.DescriptorCollectionChanged -= PointOfInterest_DescriptorCollectionChanged;
            PointOfInterest.OnUntappedDustDepositsChange -= PointOfInterest_OnUntappedDustDepositsChange;
        }
        WorldPatchDependantBehaviour.ClearContentASAP(base.gameObject);
        // These destroy calls clear the type and icon contents, which the Empty asserts below then
        // check.
        DestroyPointOfInterestType();
        DestroyPointOfInterestIcon();
        DestroyPointOfInterestFX();
        PointOfInterest = null;
        // The base content has no destroy method of its own, so it is cleared here.
        if (worldEntityHelperContent != null)
        {
            worldEntityHelperContent.Clear();
            worldEntityHelperContent = null;
        }
        if (worldEntityHelperContentPOIType != null)
        {
            Diagnostics.Assert(worldEntityHelperContentPOIType.Empty);
            worldEntityHelperContentPOIType = null;
        }
        if (worldEntityHelperContentIcon != null)
        {
            Diagnostics.Assert(worldEntityHelperContentIcon.Empty);
            worldEntityHelperContentIcon = null;
        }
        if (PlayerControllerRepositoryService != null)
        {
            PlayerControllerRepositoryService.ActivePlayerControllerChange -= PlayerControllerRepositoryService_ActivePlayerControllerChange;
            PlayerControllerRepositoryService = null;
        }
        if (departmentOfScience != null)
        {
            departmentOfScience.TechnologyUnlocked -= DepartmentOfScience_TechnologyUnlocked;
            departmentOfScience = null;
        }
        GlobalPositionningService = null;
        WorldEntityMappingService = null;
        interpreterContext = null;
        // Base release runs last, after all references owned here are dropped.
        base.Release();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // These asserts hold only if Release ran before the object was destroyed.
        Diagnostics.Assert(interpreterContext == null);
        Diagnostics.Assert(pointOfInterestFxObject == null);
        Diagnostics.Assert(pointOfInterestFxPrefab == null);
        Diagnostics.Assert(pointOfInterestTypeObject == null);
        Diagnostics.Assert(pointOfInterestTypePrefab == null);
        Diagnostics.Assert(pointOfInterestIconObject == null);
        Diagnostics.Assert(worldEntityHelperContent == null);
        Diagnostics.Assert(worldEntityHelperContentPOIType == null);
        Diagnostics.Assert(worldEntityHelperContentIcon == null);
        Diagnostics.Assert(departmentOfScience == null);
        Diagnostics.Assert(PointOfInterest == null);
    }

    protected virtual void CreatePointOfInterestIcon()
    {
        // A null result means no icon is mapped; the icon content is then left as it was.
        pointOfInterestIconObject = WorldEntityMappingService.Instantiate(PointOfInterest, "PointOfInterest.Icon", interpreterContext);
        if (pointOfInterestIconObject == null)
        {
            return;
        }
        // Reports the object just instantiated, so it must be read straight after Instantiate.
        string assetPath = WorldEntityMappingService.LastInstanciedObjectAssetPath();
        pointOfInterestIconObject.transform.parent = base.transform;
        pointOfInterestIconObject.transform.localPosition = Vector3.zero;
        if (worldEntityHelperContentIcon == null)
        {
            worldEntityHelperContentIcon = new WorldEntityHelper.WorldEntityHelperContent();
        }
        // An empty asset path falls back to the template name plus the object name as the
        // instancing key.
        string instancingKey = (!(assetPath == string.Empty)) ? assetPath : ((string)PointOfInterest.PointOfInterestDefinition.PointOfInterestTemplateName + pointOfInterestIconObject.name);
        // Icons use a fixed cap of 256 and the icon layer.
        WorldEntityHelper.CombinesMeshOrInstanciateIFP(instancingKey, pointOfInterestIconObject, WorldPosition, 256, PrimitiveLayerMask.POIIcon, PrimitiveLayerMask.POIFx, worldEntityHelperContentIcon);
        worldEntityHelperContentIcon.SetVisible(isBasicPointOfInterestVisible);
    }

    protected virtual void CreateOrRegeneratePointOfInterestFXTypeIFN()
    {
        // The same prefab as before, including null both times, leaves the current FX untouched.
        GameObject prefab = WorldEntityMappingService.GetPrefab(PointOfInterest, "PointOfInterest.FX", interpreterContext);
        if (prefab == pointOfInterestFxPrefab)
        {
            return;
        }
        // The old FX is removed before any replacement. Object and prefab are set together, so
        // both are null afterwards, as the asserts check.
        DestroyPointOfInterestFX();
        Diagnostics.Assert(pointOfInterestFxPrefab == null);
        Diagnostics.Assert(pointOfInterestFxObject == null);
        // A null prefab leaves the point with no FX.
        if (!(prefab == null))
        {
            pointOfInterestFxPrefab = prefab;
            pointOfInterestFxObject = UnityEngine.Object.Instantiate(pointOfInterestFxPrefab);
            pointOfInterestFxObject.name = WorldEntityMappingService.LastInstanciedObjectAssetName();
            pointOfInterestFxObject.transform.parent = base.transform;
            pointOfInterestFxObject.transform.localPosition = Vector3.zero;
            pointOfInterestFxObject.transform.localRotation = Quaternion.identity;
            // A new FX object follows the current visibility instead of appearing unconditionally.
            pointOfInterestFxObject.SetActive(isBasicPointOfInterestVisible);
        }
    }

    protected virtual void CreateOrRegeneratePointOfInterestTypeIFN()
    {
        // Visibility is recomputed on every call, so a descriptor change such as an added
        // improvement also re-applies the technology rule.
        UpdatePointOfInterestVisibility();
        GameObject prefab = null;
        // The mapping key is chosen by whether the point has an improvement.
        if (PointOfInterest.PointOfInterestImprovement != null)
        {
            prefab = WorldEntityMappingService.GetPrefab(PointOfInterest, "PointOfInterest.Improvement");
        }
        else
        {
            prefab = WorldEntityMappingService.GetPrefab(PointOfInterest, "PointOfInterest.NoImprovement");
        }
        // Read before the early return so it belongs to the GetPrefab call above.
        string assetPath = WorldEntityMappingService.LastInstanciedObjectAssetPath();
        // An unchanged prefab keeps the existing model and its instancing.
        if (prefab == pointOfInterestTypePrefab)
        {
            return;
        }
        if (pointOfInterestTypeObject != null)
        {
            DestroyPointOfInterestType();
            Diagnostics.Assert(pointOfInterestTypeObject == null);
            Diagnostics.Assert(pointOfInterestTypePrefab == null);
        }
        // With no mapped prefab, the old model has been removed and nothing replaces it.
        if (prefab == null)
        {
            return;
        }
        pointOfInterestTypePrefab = prefab;
        pointOfInterestTypeObject = UnityEngine.Object.Instantiate(pointOfInterestTypePrefab);
        Diagnostics.Assert(pointOfInterestTypeObject != null);
        Diagnostics.Assert(!string.IsNullOrEmpty(assetPath));
        pointOfInterestTypeObject.name = WorldEntityMappingService.LastInstanciedObjectAssetName();
        pointOfInterestTypeObject.transform.parent = base.transform;
        pointOfInterestTypeObject.transform.localPosition = Vector3.zero;
        if (pointOfInterestTypeObject != null)
        {
            if (worldEntityHelperContentPOIType == null)
            {
                worldEntityHelperContentPOIType = new WorldEntityHelper.WorldEntityHelperContent();
            }
            // Instancing is used unless POITypeMaxInstancingCount is 0 or neither cap is positive.
            // Example: MaxInstancingCount 0 with -1 takes the CombinesMeshIFP path.
            if ((MaxInstancingCount > 0 || POITypeMaxInstancingCount > 0) && POITypeMaxInstancingCount != 0)
            {
                int maxInstancingCount = (POITypeMaxInstancingCount <= 0) ? MaxInstancingCount : POITypeMaxInstancingCount;
                // Owned points prefix the key with the empire's affinity name and "/", so each
                // affinity gets its own instancing group when no asset path exists.
                string affinityPrefix = (PointOfInterest.Empire == null) ? string.Empty : ((string)PointOfInterest.Empire.Faction.Affinity.Name + "/");
                string instancingKey = (!(assetPath == string.Empty)) ? assetPath : (affinityPrefix + (string)PointOfInterest.PointOfInterestDefinition.PointOfInterestTemplateName + pointOfInterestTypeObject.name);
                WorldEntityHelper.CombinesMeshOrInstanciateIFP(instancingKey, pointOfInterestTypeObject, WorldPosition, maxInstancingCount, PrimitiveLayerMask.POI, PrimitiveLayerMask.POIFx, worldEntityHelperContentPOIType);
            }
            else
            {
                WorldEntityHelper.CombinesMeshIFP(pointOfInterestTypeObject, WorldPosition, PrimitiveLayerMask.POI, PrimitiveLayerMask.POIFx, worldEntityHelperContentPOIType);
            }
            // Both branches apply the visibility flag. The apparition animation, at the entity's
            // height, plays only with POITypeAutoGOTEffect on and the point visible.
            if (POITypeAutoGOTEffect && isBasicPointOfInterestVisible)
            {
                worldEntityHelperContentPOIType.SetVisible(isBasicPointOfInterestVisible);
                worldEntityHelperContentPOIType.LaunchAnimationGOTEffectIFN(GOTEffectApparitionDuration, false, base.transform.position.y);
            }
            else
            {
                worldEntityHelperContentPOIType.SetVisible(isBasicPointOfInterestVisible);
            }
        }
    }

    protected virtual void DestroyPointOfInterestIcon()
    {
        // The instancing content is cleared before the icon object it was built from is destroyed.
        if (worldEntityHelperContentIcon != null)
        {
            worldEntityHelperContentIcon.Clear();
        }
        if (pointOfInterestIconObject != null)
        {
            UnityEngine.Object.DestroyImmediate(pointOfInterestIconObject);
            pointOfInterestIconObject = null;
        }
    }

    protected virtual void DestroyPointOfInterestFX()
    {
        if (pointOfInterestFxObject != null)
        {
            UnityEngine.Object.DestroyImmediate(pointOfInterestFxObject);
            pointOfInterestFxObject = null;
            // The prefab is reset with the object, so the next regeneration instantiates again.
            pointOfInterestFxPrefab = null;
        }
    }

    protected virtual void DestroyPointOfInterestType()
    {
        if (worldEntityHelperContentPOIType != null)
        {
            // The vanishing animation is launched before Clear, while the content still exists.
            if (POITypeAutoGOTEffect)
            {
                worldEntityHelperContentPOIType.LaunchAnimationGOTEffectIFN(GOTEffectVanishingDuration, true, base.transform.position.y);
            }
            worldEntityHelperContentPOIType.Clear();
        }
        if (pointOfInterestTypeObject != null)
        {
            UnityEngine.Object.DestroyImmediate(pointOfInterestTypeObject);
            pointOfInterestTypeObject = null;
            pointOfInterestTypePrefab = null;
        }
        // The tooltip is emptied here; callers that rebuild the model call UpdateTooltipContent
        // afterwards.
        CursorTarget cursorTarget = GetComponent<CursorTarget>();
        if (cursorTarget != null)
        {
            cursorTarget.EditableTooltipClass = string.Empty;
            cursorTarget.EditableTooltipContent = string.Empty;
            cursorTarget.EditableTooltipContext = null;
        }
    }

    protected virtual void PlayerControllerRepositoryService_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
    {
        // The subscription moves from the old player's research department to the new one, because
        // research state belongs to the active empire.
        if (departmentOfScience != null)
        {
            departmentOfScience.TechnologyUnlocked -= DepartmentOfScience_TechnologyUnlocked;
        }
        departmentOfScience = e.ActivePlayerController.Empire.GetAgency<DepartmentOfScience>();
        if (departmentOfScience != null)
        {
            departmentOfScience.TechnologyUnlocked += DepartmentOfScience_TechnologyUnlocked;
        }
        // Visibility depends on the active player's research, so it is re-evaluated for the new
        // player.
        UpdatePointOfInterestVisibility();
    }

    protected void UpdatePointOfInterestVisibility()
    {
        bool flag = false;
        // The point is hidden only when it has no improvement, its definition names a
        // VisibilityTechnology, and either no department is tracked or that technology is not
        // Researched. Example: an unimproved point needing an unresearched technology stays hidden
        // until that research unlocks it.
        if (PointOfInterest.PointOfInterestImprovement == null && !flag && PointOfInterest.PointOfInterestDefinition.TryGetValue("VisibilityTechnology", out string visibilityTechnology) && (departmentOfScience == null || departmentOfScience.GetTechnologyState(visibilityTechnology) != DepartmentOfScience.ConstructibleElement.State.Researched))
        {
            HideBasicPointOfInterest();
        }
        else
        {
            ShowBasicPointOfInterest();
        }
    }

    private void DepartmentOfScience_TechnologyUnlocked(object sender, ConstructibleElementEventArgs e)
    {
        // Every unlock triggers a re-check, not only unlocks of the named technology.
        UpdatePointOfInterestVisibility();
    }

    private void HideBasicPointOfInterest()
    {
        // Acts only when the point turns from visible to hidden, so repeated calls do not
        // invalidate the patch again.
        if (isBasicPointOfInterestVisible)
        {
            isBasicPointOfInterestVisible = false;
            if (worldEntityHelperContent != null)
            {
                worldEntityHelperContent.SetVisible(isBasicPointOfInterestVisible);
            }
            if (worldEntityHelperContentPOIType != null)
            {
                worldEntityHelperContentPOIType.SetVisible(isBasicPointOfInterestVisible);
            }
            if (worldEntityHelperContentIcon != null)
            {
                worldEntityHelperContentIcon.SetVisible(isBasicPointOfInterestVisible);
            }
            if (pointOfInterestFxObject != null)
            {
                pointOfInterestFxObject.SetActive(isBasicPointOfInterestVisible);
            }
            if (pointOfInterestIconObject != null)
            {
                pointOfInterestIconObject.SetActive(isBasicPointOfInterestVisible);
            }
            // The patch is invalidated and the tooltip refreshed, because the tooltip class is
            // emptied while the point is hidden.
            InvalidatePatch();
            UpdateTooltipContent();
        }
    }

    private void InvalidatePatch()
    {
        WorldPatch worldPatch = GlobalPositionningService.GetWorldPatch(WorldPosition);
        // No patch at this position means there is nothing to invalidate.
        if (worldPatch != null)
        {
            worldPatch.Invalidate(110616uL);
        }
    }

    private void PointOfInterest_DescriptorCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        // The type model and FX are rebuilt only if their prefab changed. The icon is always
        // destroyed and recreated.
        CreateOrRegeneratePointOfInterestTypeIFN();
        DestroyPointOfInterestIcon();
        CreatePointOfInterestIcon();
        CreateOrRegeneratePointOfInterestFXTypeIFN();
        UpdateTooltipContent();
        // The patch is redrawn here only while the point is visible; hiding and showing invalidate
        // it themselves.
        if (isBasicPointOfInterestVisible)
        {
            InvalidatePatch();
        }
    }

    private void PointOfInterest_OnUntappedDustDepositsChange(object sender, EventArgs e)
    {
        UpdateTooltipContent();
    }

    private void ShowBasicPointOfInterest()
    {
        // Acts only when the point turns from hidden to visible.
        if (!isBasicPointOfInterestVisible)
        {
            isBasicPointOfInterestVisible = true;
            if (worldEntityHelperContent != null)
            {
                worldEntityHelperContent.SetVisible(isBasicPointOfInterestVisible);
                // The base mesh and type model fade in only on their first showing. The icon and
                // FX are just toggled.
                if (!apparitionAnimationDone)
                {
                    worldEntityHelperContent.LaunchAnimationGOTEffectIFN(1f, false, base.transform.position.y);
                }
            }
            if (worldEntityHelperContentPOIType != null)
            {
                worldEntityHelperContentPOIType.SetVisible(isBasicPointOfInterestVisible);
                if (!apparitionAnimationDone)
                {
                    worldEntityHelperContentPOIType.LaunchAnimationGOTEffectIFN(1f, false, base.transform.position.y);
                }
            }
            if (worldEntityHelperContentIcon != null)
            {
                worldEntityHelperContentIcon.SetVisible(isBasicPointOfInterestVisible);
            }
            if (pointOfInterestFxObject != null)
            {
                pointOfInterestFxObject.SetActive(isBasicPointOfInterestVisible);
            }
            if (pointOfInterestIconObject != null)
            {
                pointOfInterestIconObject.SetActive(isBasicPointOfInterestVisible);
            }
            // Set after both contents are handled, so later shows skip the animation.
            apparitionAnimationDone = true;
            InvalidatePatch();
            UpdateTooltipContent();
        }
    }

    private void UpdateTooltipContent()
    {
        // Entities without a CursorTarget keep no tooltip.
        CursorTarget cursorTarget = GetComponent<CursorTarget>();
        if (cursorTarget != null)
        {
            // Improved points show the improvement's name under the "PointOfInterest" class.
            if (PointOfInterest.PointOfInterestImprovement != null)
            {
                cursorTarget.EditableTooltipClass = "PointOfInterest";
                cursorTarget.EditableTooltipContent = (string)PointOfInterest.PointOfInterestImprovement.Name;
                cursorTarget.EditableTooltipContext = PointOfInterest;
                if (PointOfInterest.Region.MinorEmpire != null)
                {
                    BarbarianCouncil barbarianCouncil = PointOfInterest.Region.MinorEmpire.GetAgency<BarbarianCouncil>();
                    Village village = barbarianCouncil.GetVillageAt(PointOfInterest.WorldPosition);
                    // An unpacified village of the region's minor empire at this cell switches the
                    // tooltip to the garrison class, with the village as context.
                    if (village != null && !village.HasBeenPacified)
                    {
                        cursorTarget.EditableTooltipClass = "PointOfInterest.Garrison";
                        cursorTarget.EditableTooltipContent = (string)PointOfInterest.PointOfInterestImprovement.Name;
                        cursorTarget.EditableTooltipContext = village;
                    }
                }
            }
            else if (isBasicPointOfInterestVisible)
            {
                string tooltipClass = string.Empty;
                // Unimproved visible points use the template's TooltipClass property when it has
                // one, else the default class.
                if (PointOfInterest.PointOfInterestDefinition.PointOfInterestTemplate.Properties.TryGetValue("TooltipClass", out tooltipClass))
                {
                    cursorTarget.EditableTooltipClass = tooltipClass;
                }
                else
                {
                    cursorTarget.EditableTooltipClass = "PointOfInterest";
                }
                cursorTarget.EditableTooltipContent = (string)PointOfInterest.PointOfInterestDefinition.PointOfInterestTemplateName;
                cursorTarget.EditableTooltipContext = PointOfInterest;
            }
            else
            {
                // While hidden, only the class is emptied; content and context keep their previous
                // values.
                cursorTarget.EditableTooltipClass = string.Empty;
            }
            // The suffix is appended to the current content. Example: an improvement named "Foo"
            // becomes "Foo_DustDeposit".
            if (PointOfInterest.UntappedDustDeposits)
            {
                cursorTarget.EditableTooltipContent += "_DustDeposit";
            }
        }
    }

    Transform IWorldEntityWithCulling.Transform => Transform;
}
