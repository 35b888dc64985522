/*
 * Builds and maintains the 3D presence of one city district on the world map: the district-type
 * model, a separation piece on each of the six hex edges, siege fences and banners while the city
 * is besieged, the city boundary outline on the city's own tile, booster effects and a camp
 * boundary. Ignite binds the view to its District and City, subscribes to their change events and
 * builds everything once. Each event handler then rebuilds only the pieces its event can affect,
 * and Release tears everything down and unsubscribes. Edge pieces come from
 * FillDistrictSeparations, which classifies each neighbour tile. Two arrays, swapped at each pass,
 * let RegenerateDistrictSeparation rebuild only the edges whose classification changed. The city
 * field is kept in step with District by the property setter, and several methods assert that the
 * pair stays consistent.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.View;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// One instance is bound to one District in Ignite. Every per-edge array is indexed 0 to 5 by
/// WorldOrientation, so index i means the same hex edge in all of them.
/// </summary>
public class WorldDistrict : WorldEntity, IWorldEntityWithCulling, IWorldEntityWithInterfaceConstraintCulling
{
    /// <summary>
    /// Resolved lazily into factionColorShaderPropertyId by SetFactionColor.
    /// </summary>
    private static readonly string FactionColorShaderPropertyName = "_FactionColor";

    /// <summary>
    /// -1 marks the id as not yet looked up; being static, the cached id is shared by all
    /// instances.
    /// </summary>
    private static int factionColorShaderPropertyId = -1;

    /// <summary>
    /// Combined meshes and effects of the base district geometry built in Ignite; Release clears it
    /// and sets it to null.
    /// </summary>
    private WorldEntityHelper.WorldEntityHelperContent worldEntityHelperContentBase;

    /// <summary>
    /// Content for the district-type model. It is created on first use in
    /// CreateOrRegenerateDistrictTypeIFN and kept across regenerations; DestroyDistrictType only
    /// clears it.
    /// </summary>
    private WorldEntityHelper.WorldEntityHelperContent worldEntityHelperContentDistrictType;

    [SerializeField]
    private UnityEngine.GameObject cityBoundaryPrefab;

    [SerializeField]
    private GameObject campBoundaryControllerPrefab;

    /// <summary>
    /// Set only for a camp district of a city that has a Camp; Release destroys its GameObject and
    /// nulls it.
    /// </summary>
    private CampBoundaryController campBoundaryController;

    private UnityEngine.GameObject districtTypeObject;

    /// <summary>
    /// The prefab behind districtTypeObject. Comparing a newly mapped prefab against it lets
    /// CreateOrRegenerateDistrictTypeIFN skip the rebuild when nothing changed.
    /// </summary>
    private UnityEngine.GameObject districtTypeObjectPrefab;

    private UnityEngine.GameObject cityBoundaryObject;

    private District district;

    /// <summary>
    /// Copy of district.City, written only by the District setter so the two stay in step; Release
    /// relies on it becoming null when District is cleared.
    /// </summary>
    private City city;

    /// <summary>
    /// Six slots, one per hex edge; a slot is null while its edge has no separation piece.
    /// </summary>
    private WorldEntityHelper.WorldEntityHelperContent[] worldEntityHelperContentBattlement;

    private UnityEngine.GameObject[] battlementGameObjects;

    /// <summary>
    /// Allocated on the first regeneration that finds the city besieged, so it may stay null for
    /// the whole lifetime of the view.
    /// </summary>
    private UnityEngine.GameObject[] siegeFenceGameObjects;

    /// <summary>
    /// Swapped with previousDistrictSeparationType at each regeneration instead of copied, so after
    /// FillDistrictSeparations the two arrays hold the new and the last classification side by
    /// side.
    /// </summary>
    private DistrictSeparationType[] currentDistrictSeparationType;

    private DistrictSeparationType[] previousDistrictSeparationType;

    public Vector3 AnchorPosition
    {
        get
        {
            // The anchor sits one unit above the transform, and a camp uses half a unit instead.
            // For example, a district at y = 2 anchors at y = 3, and a camp at y = 2.5.
            Vector3 position = base.transform.position + UnityEngine.Vector3.up;
            if (this.District.Type == DistrictType.Camp)
            {
                position = base.transform.position + 0.5f * UnityEngine.Vector3.up;
            }
            return position;
        }
    }

    bool IWorldEntityWithCulling.Visible { get; set; }

    bool IWorldEntityWithCulling.PrepareForCulling()
    {
        // Only checks that Ignite bound a city matching the district; readiness is always reported
        // as true.
        Cyrotor.Diagnostics.Assert(this.city != null && this.city == this.District.City);
        return true;
    }

    public CampBoundaryController GetCampBoundaryController()
    {
        // Null unless Ignite built a camp boundary for this district.
        return campBoundaryController;
    }

    public DistrictWorldCursorTarget CursorTarget
    {
        get;
        private set;
    }

    public District District
    {
        get
        {
            return this.district;
        }
        // Setting the district also refreshes city from it, so a null district always leaves city
        // null.
        private set
        {
            this.district = value;
            this.city = (this.district == null ? null : this.district.City);
        }
    }

    private Cyrotor.Unity.View.ICursorService CursorService
    {
        get;
        set;
    }

    private IGlobalPositionningService GlobalPositionningService
    {
        get;
        set;
    }

    private IWorldEntityMappingService WorldEntityMappingService
    {
        get;
        set;
    }

    /// <summary>
    /// Runs as a coroutine, so base ignition completes before any service lookup. District must be
    /// set here, which also sets city, before any district or city event is subscribed.
    /// </summary>
    public override System.Collections.IEnumerator Ignite(IGameEntity gameEntity, Cyrotor.Unity.Framework.IServiceProvider serviceProvider)
    {
        yield return base.Ignite(gameEntity, serviceProvider);
        // The positioning and mapping services come from the provider passed in, while the cursor
        // service is fetched from the global service registry.
        this.GlobalPositionningService = serviceProvider.GetService<IGlobalPositionningService>();
        this.WorldEntityMappingService = serviceProvider.GetService<IWorldEntityMappingService>();
        this.CursorService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.View.ICursorService>();
        // Reuses a cursor target component already on the object and adds one only when none
        // exists.
        this.CursorTarget = base.GetComponent<DistrictWorldCursorTarget>();
        if (this.CursorTarget == null)
        {
            this.CursorTarget = base.gameObject.AddComponent<DistrictWorldCursorTarget>();
        }
        // An entity of any other type yields null here, and ignition then fails with the exception
        // below.
        this.District = (gameEntity as District);
        if (this.District == null)
        {
            throw new System.InvalidOperationException("The game entity is not an district.");
        }
        // Every subscription made here is undone in Release.
        this.District.DescriptorCollectionChanged += this.District_DescriptorCollectionChanged;
        this.District.LevelChange += this.District_LevelChanged;
        Cyrotor.Diagnostics.Assert(this.city != null && this.city == this.District.City);
        this.city.CitySiegeChange += this.City_CitySiegeChange;
        this.city.CityOwnerChange += this.City_CityOwnerChange;
        this.city.CityDistrictCollectionChange += this.City_CityDistrictCollectionChange;
        this.city.CityCadastralChange += this.City_CityCadastralChange;
        // The position is copied from the district before Attach uses it to look up the world
        // patch.
        this.WorldPosition = this.District.WorldPosition;
        this.Attach();
        this.worldEntityHelperContentBase = new WorldEntityHelper.WorldEntityHelperContent();
        WorldEntityHelper.CombinesMeshIFP(this, this.WorldPosition, PrimitiveLayerMask.WorldDistrict, PrimitiveLayerMask.WorldDistrictFx, this.worldEntityHelperContentBase);
        // Registered into the same base content, so Release clears it together with the combined
        // meshes.
        WorldEntityHelper.AddCircularProtection(this, this.District.WorldPosition, 0.5f, this.worldEntityHelperContentBase);
        // Six slots per array, one for each hex neighbour as numbered by WorldOrientation 0 to 5.
        this.worldEntityHelperContentBattlement = new WorldEntityHelper.WorldEntityHelperContent[6];
        this.battlementGameObjects = new UnityEngine.GameObject[6];
        this.currentDistrictSeparationType = new DistrictSeparationType[6];
        this.previousDistrictSeparationType = new DistrictSeparationType[6];
        // Appear animations run longer while the loading screen is up. The type model takes 7 s
        // instead of 5, and separations take 4.5 s instead of 2.5.
        this.CreateOrRegenerateDistrictTypeIFN((!LoadingScreen.LoadingInProgress) ? 5f : 7f, null);
        // Builds the boundary only on the city-center tile; every other district leaves
        // cityBoundaryObject null, which the event handlers check before regenerating it.
        this.CreateCityBoundaryIFN();
        // forceRegeneration is false. On this first pass, the previous array holds default enum
        // values, so an edge is built wherever its computed type differs from that default.
        this.RegenerateDistrictSeparation(false, (!LoadingScreen.LoadingInProgress) ? 2.5f : 4.5f);
        // Only the district on the city's own tile listens for boosters, so booster effects are
        // shown once per city.
        if (this.WorldPosition == this.city.WorldPosition)
        {
            DepartmentOfPlanificationAndDevelopment agency = this.city.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
            if (agency != null)
            {
                agency.BoosterCollectionChange += new System.EventHandler<BoosterCollectionChangeEventArgs>(this.WorldDistrict_BoosterCollectionChange);
                // Replays boosters already active on this city through the handler used for live
                // Add events, so effects that began before this view existed appear too.
                Booster[] activeBoosters = agency.GetActiveBoosters();
                for (int i = 0; i < activeBoosters.Length; i++)
                {
                    if (activeBoosters[i].TargetGUID == this.city.GUID)
                    {
                        this.WorldDistrict_BoosterCollectionChange(this, new BoosterCollectionChangeEventArgs(BoosterCollectionChangeAction.Add, activeBoosters[i]));
                    }
                }
            }
        }
        // Needs both a camp district and a Camp on the city; the controller is parented under this
        // view so it moves with it.
        if (this.city.Camp != null && this.District.Type == DistrictType.Camp)
        {
            GameObject campBoundaryControllerInstance = UnityEngine.Object.Instantiate(this.campBoundaryControllerPrefab);
            campBoundaryControllerInstance.transform.SetParent(base.gameObject.transform);
            campBoundaryController = campBoundaryControllerInstance.GetComponent<CampBoundaryController>();
            campBoundaryController.Initialize(this.city.Camp);
        }
    }

    /// <summary>
    /// Builds a mask of invalidation flags for the patch under this district: for3D sets bits 3 and
    /// 4, and forFids sets bit 25. For example, (true, true) gives
    /// (1&lt;&lt;3)|(1&lt;&lt;4)|(1&lt;&lt;25). Nothing happens when no patch covers the position.
    /// </summary>
    public void InvalidatePatch(bool for3D, bool forFids)
    {
        WorldPatch worldPatch = this.GlobalPositionningService.GetWorldPatch(this.WorldPosition);
        if (worldPatch != null)
        {
            ulong invalidationFlags = 0uL;
            if (for3D)
            {
                invalidationFlags |= (1uL << 3 | 1uL << 4);
            }
            if (forFids)
            {
                invalidationFlags |= 1uL << 25;
            }
            worldPatch.Invalidate(invalidationFlags);
        }
    }

    /// <summary>
    /// Tear-down runs in this order: contents fade and are cleared, the patch is invalidated, loose
    /// GameObjects are destroyed, then events are unsubscribed while city is still set. Only after
    /// that is District cleared, which also clears city.
    /// </summary>
    public override void Release()
    {
        base.Release();
        if (this.worldEntityHelperContentBase != null)
        {
            // Each content starts a 1 s effect with the true flag, which is used everywhere
            // content is removed, before being cleared.
            this.worldEntityHelperContentBase.LaunchAnimationGOTEffectIFN(1f, true, base.transform.position.y);
            this.worldEntityHelperContentBase.Clear();
            this.worldEntityHelperContentBase = null;
        }
        if (this.worldEntityHelperContentDistrictType != null)
        {
            this.worldEntityHelperContentDistrictType.LaunchAnimationGOTEffectIFN(1f, true, base.transform.position.y);
            this.worldEntityHelperContentDistrictType.Clear();
            this.worldEntityHelperContentDistrictType = null;
        }
        for (int i = 0; i < this.worldEntityHelperContentBattlement.Length; i++)
        {
            if (this.worldEntityHelperContentBattlement[i] != null)
            {
                this.worldEntityHelperContentBattlement[i].LaunchAnimationGOTEffectIFN(1f, true, base.transform.position.y);
                this.worldEntityHelperContentBattlement[i].Clear();
                this.worldEntityHelperContentBattlement[i] = null;
            }
        }
        WorldPatchDependantBehaviour.ClearContentASAP(base.gameObject);
        // Invalidates both the 3D and the fids flags once all combined contents are cleared.
        this.InvalidatePatch(true, true);
        this.worldEntityHelperContentBattlement = null;
        for (int i = 0; i < this.battlementGameObjects.Length; i++)
        {
            if (this.battlementGameObjects[i] != null)
            {
                UnityEngine.Object.DestroyImmediate(this.battlementGameObjects[i], true);
            }
        }
        // siegeFenceGameObjects is null when no siege happened while this view existed, so the
        // loop bound falls back to zero.
        for (int i = 0; i < ((this.siegeFenceGameObjects == null) ? 0 : this.siegeFenceGameObjects.Length); i++)
        {
            if (this.siegeFenceGameObjects[i] != null)
            {
                UnityEngine.Object.DestroyImmediate(this.siegeFenceGameObjects[i], true);
            }
        }
        if (this.CursorTarget != null)
        {
            this.CursorTarget = null;
        }
        // Precondition: city must be non-null here, as it is after a successful Ignite.
        this.city.CityDistrictCollectionChange -= new System.ComponentModel.CollectionChangeEventHandler(this.City_CityDistrictCollectionChange);
        // Matches the Ignite condition, since only the city-center view subscribed to booster
        // changes.
        if (this.city != null && this.city.WorldPosition == this.WorldPosition && this.city.Empire != null)
        {
            DepartmentOfPlanificationAndDevelopment agency = this.city.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
            if (agency != null)
            {
                agency.BoosterCollectionChange -= new System.EventHandler<BoosterCollectionChangeEventArgs>(this.WorldDistrict_BoosterCollectionChange);
            }
        }
        if (this.cityBoundaryObject)
        {
            MeshFilter meshFilter = this.cityBoundaryObject.GetComponent<MeshFilter>();
            // Reading MeshFilter.mesh returns this renderer's own mesh instance. It is detached
            // and destroyed explicitly because Unity does not free instantiated meshes with their
            // GameObject.
            Mesh mesh = meshFilter.mesh;
            meshFilter.mesh = null;
            UnityEngine.Object.DestroyImmediate(mesh, true);
            this.cityBoundaryObject = null;
            Cyrotor.Diagnostics.Assert(!(this.city == null));
        }
        if (this.campBoundaryController != null)
        {
            // The controller releases its own resources before its GameObject is destroyed.
            campBoundaryController.Release();
            UnityEngine.Object.DestroyImmediate(campBoundaryController.gameObject);
            campBoundaryController = null;
        }
        if (this.District != null)
        {
            // Unsubscribes while city is still set; setting District to null next also nulls city,
            // which the following assert confirms.
            this.District.DescriptorCollectionChanged -= this.District_DescriptorCollectionChanged;
            this.District.LevelChange -= this.District_LevelChanged;
            this.city.CitySiegeChange -= new System.EventHandler(this.City_CitySiegeChange);
            this.city.CityOwnerChange -= new System.EventHandler(this.City_CityOwnerChange);
            this.city.CityCadastralChange -= new System.EventHandler(this.City_CityCadastralChange);
            this.District = null;
            Cyrotor.Diagnostics.Assert(this.city == null);
        }
        // Runs last because it only touches the type-model fields and needs neither District nor
        // city.
        DestroyDistrictType();
        this.GlobalPositionningService = null;
    }

    /// <summary>
    /// Walks every MeshRenderer under the object, inactive ones included, and sets the color on
    /// each material exposing the faction-color property; other materials are left as they are.
    /// MeshRenderer.materials yields per-renderer instances, so the color stays off other objects
    /// sharing the source materials.
    /// </summary>
    private static void SetFactionColor(GameObject gameObject, Color color)
    {
        if (factionColorShaderPropertyId == -1)
        {
            factionColorShaderPropertyId = Shader.PropertyToID(FactionColorShaderPropertyName);
        }
        MeshRenderer[] componentsInChildren = gameObject.GetComponentsInChildren<UnityEngine.MeshRenderer>(true);
        foreach (MeshRenderer meshRenderer in componentsInChildren)
        {
            for (int i = 0; i < meshRenderer.materials.Length; i++)
            {
                Material material = meshRenderer.materials[i];
                if (material.HasProperty(factionColorShaderPropertyId))
                {
                    material.SetColor(factionColorShaderPropertyId, color);
                }
            }
        }
    }

    /// <summary>
    /// Classifies each of the six hex edges as None, Battlement, BattlementDoor or CliffBattlement.
    /// Each district gets a curve type: Exploitation 0, Center and Extension 1, Improvement 1 if
    /// its tile passes the IsConstructible check and otherwise 0, and any other type -1. The result
    /// depends on both curve types, whether a same-city district is next door, the terrain height
    /// difference and whether a ground road crosses the edge.
    /// </summary>
    private static void FillDistrictSeparations(District district, IWorldPositionningService worldPositionningService, DistrictSeparationType[] districtSeparations)
    {
        sbyte heightAtPosition = worldPositionningService.GetTerrainHeight(district.WorldPosition);
        Cyrotor.Diagnostics.Assert(districtSeparations.Length == 6);
        for (int i = 0; i < 6; i++)
        {
            WorldPosition neighbourPosition = worldPositionningService.GetNeighbourTile(district.WorldPosition, (WorldOrientation)i, 1);
            // Only districts of the same city count as neighbours; a tile held by another city is
            // treated like an empty one.
            District otherDistrict = district.City.Districts.FirstOrDefault(other => other.WorldPosition == neighbourPosition);
            sbyte heightAtNeighbourPosition = worldPositionningService.GetTerrainHeight(neighbourPosition);
            // Stays -1 for a type not listed below, such as a camp, which then falls into the
            // non-positive branches.
            int localDistrictCurveType = -1;
            switch (district.Type)
            {
                case DistrictType.Exploitation:
                    localDistrictCurveType = 0;
                    break;
                case DistrictType.Center:
                case DistrictType.Extension:
                    localDistrictCurveType = 1;
                    break;
                case DistrictType.Improvement:
                    localDistrictCurveType = 0;
                    if (worldPositionningService != null && worldPositionningService.IsConstructible(district.WorldPosition, WorldPositionning.PreventsDistrictTypeExtensionConstruction))
                    {
                        localDistrictCurveType = 1;
                    }
                    break;
            }
            if (otherDistrict == null)
            {
                // With no neighbouring district and a curved type, an edge facing ground at least
                // 2 height steps higher gets no wall. Otherwise a crossing road makes a door, and
                // no road makes a cliff battlement. For example, own height 3 and neighbour 5
                // gives 3 <= 5 - 2, so None, while a neighbour at 4 gives a door or a cliff
                // battlement.
                if (localDistrictCurveType > 0)
                {
                    if (heightAtPosition <= heightAtNeighbourPosition - 2)
                    {
                        districtSeparations[i] = DistrictSeparationType.None;
                    }
                    else
                    {
                        bool doesARoadPassInDistrictTo = DoesARoadPassInDistrictTo(district, neighbourPosition);
                        districtSeparations[i] = (doesARoadPassInDistrictTo ? DistrictSeparationType.BattlementDoor : DistrictSeparationType.CliffBattlement);
                    }
                }
                else if (worldPositionningService != null && !worldPositionningService.IsConstructible(district.WorldPosition, WorldPositionning.PreventsDistrictTypeExtensionConstruction))
                {
                    districtSeparations[i] = DistrictSeparationType.None;
                }
                else
                {
                    bool doesARoadPassInDistrictTo = DoesARoadPassInDistrictTo(district, neighbourPosition);
                    districtSeparations[i] = ((!doesARoadPassInDistrictTo) ? DistrictSeparationType.Battlement : DistrictSeparationType.None);
                }
            }
            else
            {
                int otherDistrictCurveType = -1;
                switch (otherDistrict.Type)
                {
                    case DistrictType.Exploitation:
                        otherDistrictCurveType = 0;
                        break;
                    case DistrictType.Center:
                    case DistrictType.Extension:
                        otherDistrictCurveType = 1;
                        break;
                    case DistrictType.Improvement:
                        otherDistrictCurveType = 0;
                        if (worldPositionningService != null && worldPositionningService.IsConstructible(otherDistrict.WorldPosition, WorldPositionning.PreventsDistrictTypeExtensionConstruction))
                        {
                            otherDistrictCurveType = 1;
                        }
                        break;
                }
                // Any neighbour whose curve type is not 0, including -1, leaves this edge without
                // separation.
                if (otherDistrictCurveType != 0)
                {
                    districtSeparations[i] = DistrictSeparationType.None;
                }
                else
                {
                    // For a curved district next to a flat one, the edge gets a cliff battlement
                    // when the neighbour is 2 or more steps higher. Otherwise a crossing road
                    // gives a door, and no road gives a cliff battlement again.
                    if (localDistrictCurveType > 0)
                    {
                        if (heightAtPosition <= heightAtNeighbourPosition - 2)
                        {
                            districtSeparations[i] = DistrictSeparationType.CliffBattlement;
                            continue;
                        }
                        bool doesARoadPassInDistrictTo = DoesARoadPassInDistrictTo(district, neighbourPosition);
                        districtSeparations[i] = (doesARoadPassInDistrictTo ? DistrictSeparationType.BattlementDoor : DistrictSeparationType.CliffBattlement);
                        continue;
                    }
                    // Flat next to flat: a wall appears only where exactly one of the two tiles
                    // passes the IsConstructible check, and only when no road crosses the edge.
                    bool isDistrictSeparation = false;
                    if (worldPositionningService != null)
                    {
                        bool isConstructible = worldPositionningService.IsConstructible(district.WorldPosition, WorldPositionning.PreventsDistrictTypeExtensionConstruction);
                        bool otherIsConstructible = worldPositionningService.IsConstructible(otherDistrict.WorldPosition, WorldPositionning.PreventsDistrictTypeExtensionConstruction);
                        isDistrictSeparation = (isConstructible ^ otherIsConstructible);
                    }
                    if (isDistrictSeparation)
                    {
                        bool doesARoadPassInDistrictTo = DoesARoadPassInDistrictTo(district, neighbourPosition);
                        districtSeparations[i] = (doesARoadPassInDistrictTo ? DistrictSeparationType.None : DistrictSeparationType.Battlement);
                    }
                    else
                    {
                        districtSeparations[i] = DistrictSeparationType.None;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Looks for a ground road of the city's cadastral map whose path steps directly between the
    /// district tile and the neighbour tile, in either direction. Returns false when the city, its
    /// cadastral map or its road list is missing.
    /// </summary>
    private static bool DoesARoadPassInDistrictTo(District district, WorldPosition neighbourPosition)
    {
        if (district.City == null)
        {
            return false;
        }
        if (district.City.CadastralMap == null)
        {
            return false;
        }
        CadastralMap cadastralMap = district.City.CadastralMap;
        if (cadastralMap.Roads == null)
        {
            return false;
        }
        Cyrotor.Unity.Game.IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
        Game game = gameService.Game as Game;
        Cyrotor.Diagnostics.Assert(game != null);
        ICadasterService cadasterService = game.GetService<ICadasterService>();
        Cyrotor.Diagnostics.Assert(cadasterService != null);
        for (int i = 0; i < cadastralMap.Roads.Count; i++)
        {
            // Negative road indices are skipped.
            if (cadastralMap.Roads[i] >= 0)
            {
                Road road = cadasterService[cadastralMap.Roads[i]];
                if (road != null && road.PathfindingMovementCapacity == PathfindingMovementCapacity.Ground)
                {
                    int worldPositionsCount = road.WorldPositions.Length;
                    // Only the part of the road nearest the city center is scanned, at most one
                    // position per district plus one. For example, a city of 3 districts with a
                    // 10-tile road checks its first 4 positions, that is 3 segments.
                    int count = System.Math.Min(worldPositionsCount, district.City.Districts.Count + 1);
                    // A road may be stored starting or ending at the city center; either way, the
                    // scan walks outward from the center end.
                    if (road.WorldPositions[0] == district.City.WorldPosition)
                    {
                        for (int si = 0; si + 1 < count; si++)
                        {
                            WorldPosition worldPosition = road.WorldPositions[si];
                            WorldPosition nextWorldPosition = road.WorldPositions[si + 1];
                            if ((worldPosition == district.WorldPosition && nextWorldPosition == neighbourPosition) || (nextWorldPosition == district.WorldPosition && worldPosition == neighbourPosition))
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        int lastIndex = worldPositionsCount - 1;
                        // A road that does not start at the center is asserted to end there, and
                        // is then walked backwards from its last index.
                        Cyrotor.Diagnostics.Assert(road.WorldPositions[lastIndex] == district.City.WorldPosition);
                        for (int si = 0; si + 1 < count; si++)
                        {
                            WorldPosition worldPosition = road.WorldPositions[lastIndex - si];
                            WorldPosition nextWorldPosition = road.WorldPositions[lastIndex - si - 1];
                            if ((worldPosition == district.WorldPosition && nextWorldPosition == neighbourPosition) || (nextWorldPosition == district.WorldPosition && worldPosition == neighbourPosition))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Reparents this view under the patch covering its position, moves it to that tile's 3D
    /// position and invalidates the patch. With no patch it logs an error and leaves the transform
    /// unchanged.
    /// </summary>
    private void Attach()
    {
        WorldPatch worldPatch = this.GlobalPositionningService.GetWorldPatch(this.WorldPosition);
        if (worldPatch == null)
        {
            Cyrotor.Diagnostics.LogError("Invalid null world patch for world position '{0}'.", new object[]
            {
                this.WorldPosition.ToString()
            });
            return;
        }
        base.transform.parent = worldPatch.RootedTransform;
        UnityEngine.Vector3 position = this.GlobalPositionningService.Get3DPosition(this.WorldPosition);
        base.transform.position = position;
        this.InvalidatePatch(true, true);
    }

    /// <summary>
    /// Refreshes the tooltip on every call, but swaps the type model only when the mapping service
    /// returns a different prefab. The wonder check runs before the camp check, so the camp tooltip
    /// wins if both apply.
    /// </summary>
    private void CreateOrRegenerateDistrictTypeIFN(float animationTime = 5f, Cyrotor.Unity.Simulation.Advanced.InterpreterContext context = null)
    {
        CursorTarget.EditableTooltipClass = "District";
        CursorTarget.EditableTooltipContent = District.Type.ToString();
        if (district.SimulationObject.Tags.Contains(DistrictImprovementDefinition.ReadOnlyWonderClass))
        {
            CursorTarget.EditableTooltipClass = "District.Wonder";
            CursorTarget.EditableTooltipContent = (string)district.GetDescriptorNameFromType((StaticString)"DistrictImprovementWonder");
        }
        if (district.Type == DistrictType.Camp)
        {
            CursorTarget.EditableTooltipClass = "District.Camp";
            CursorTarget.EditableTooltipContent = (string)district.GetDescriptorNameFromType(Camp.ReadOnlyDescriptorType);
        }

        // The asset path is read right after GetPrefab and used later as the combine name.
        UnityEngine.GameObject prefab = this.WorldEntityMappingService.GetPrefab(this.District, "WorldDistrict", context);
        string objectAssetPath = this.WorldEntityMappingService.LastInstanciedObjectAssetPath();
        // Getting the same prefab as the current model, including null with no model, leaves
        // everything as it is, so repeated event calls do no rebuild.
        if (prefab == this.districtTypeObjectPrefab)
        {
            return;
        }
        if (districtTypeObject != null)
        {
            DestroyDistrictType();
        }
        Cyrotor.Diagnostics.Assert(this.districtTypeObject == null);
        Cyrotor.Diagnostics.Assert(this.districtTypeObjectPrefab == null);
        Cyrotor.Diagnostics.Assert(this.worldEntityHelperContentDistrictType == null || this.worldEntityHelperContentDistrictType.Empty);
        // A null prefab leaves the district with no type model once the old one is removed.
        if (prefab == null)
        {
            return;
        }
        this.districtTypeObjectPrefab = prefab;
        this.districtTypeObject = UnityEngine.Object.Instantiate(this.districtTypeObjectPrefab);
        Cyrotor.Diagnostics.Assert(this.districtTypeObject != null);
        Cyrotor.Diagnostics.Assert(objectAssetPath != null && objectAssetPath != string.Empty);
        this.districtTypeObject.name = this.WorldEntityMappingService.LastInstanciedObjectAssetName();
        this.districtTypeObject.transform.parent = base.transform;
        this.districtTypeObject.transform.localPosition = UnityEngine.Vector3.zero;
        this.districtTypeObject.transform.localRotation = UnityEngine.Quaternion.identity;

        // An improvement whose definition supports orientation turns the whole district view, not
        // just the model, to the orientation computed from its region and the world parameters.
        if (this.District.Type == DistrictType.Improvement)
        {
            Cyrotor.Unity.Simulation.SimulationDescriptor districtDescriptor = this.District.GetDescriptorFromType((StaticString)"DistrictImprovement");
            if (districtDescriptor != null)
            {
                Cyrotor.Unity.Framework.IDatabase<DepartmentOfIndustry.ConstructibleElement> database = Cyrotor.Unity.Framework.Databases.GetDatabase<DepartmentOfIndustry.ConstructibleElement>(false);
                DepartmentOfIndustry.ConstructibleElement districtImprovement;
                if (database != null && database.TryGetValue(districtDescriptor.Name, out districtImprovement) && districtImprovement is IDistrictImprovementWithOrientation)
                {
                    IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
                    if ((gameService != null) && (gameService.Game != null))
                    {
                        IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
                        if (worldPositionningService != null)
                        {
                            Region region = worldPositionningService.GetRegion(this.WorldPosition);
                            this.WorldOrientation = (districtImprovement as IDistrictImprovementWithOrientation).GetOrientation(region, this.WorldPosition, worldPositionningService.World.WorldParameters);
                            base.transform.localRotation = this.WorldOrientation.ToQuaternion();
                        }
                    }
                }
            }
        }
        if (this.worldEntityHelperContentDistrictType == null)
        {
            this.worldEntityHelperContentDistrictType = new WorldEntityHelper.WorldEntityHelperContent();
        }
        // The combine key is the asset path when known, and otherwise the empire affinity name
        // joined to the object name with a slash.
        string name = (objectAssetPath != null && !(objectAssetPath == string.Empty)) ? objectAssetPath : ((string)this.District.Empire.Faction.Affinity.Name + "/" + this.districtTypeObject.name);
        // Instance hint passed to the combiner: 16 for exploitations, 1 for center and
        // improvement, and 2 for extensions and any other type.
        int precomputeMaxInstances = 2;
        switch (this.District.Type)
        {
            case DistrictType.Center:
                precomputeMaxInstances = 1;
                break;
            case DistrictType.Improvement:
                precomputeMaxInstances = 1;
                break;
            case DistrictType.Exploitation:
                precomputeMaxInstances = 16;
                break;
            case DistrictType.Extension:
                precomputeMaxInstances = 2;
                break;
        }
        WorldEntityHelper.CombinesMeshOrInstanciateIFP(name, this.districtTypeObject, this.WorldPosition, precomputeMaxInstances, PrimitiveLayerMask.WorldDistrict, PrimitiveLayerMask.WorldDistrictFx, this.worldEntityHelperContentDistrictType);
        // Starts the appear effect with the false flag over animationTime seconds, then shows the
        // content.
        this.worldEntityHelperContentDistrictType.LaunchAnimationGOTEffectIFN(animationTime, false, base.transform.position.y);
        this.worldEntityHelperContentDistrictType.SetVisible(true);
    }

    /// <summary>
    /// Fades and clears the type content but keeps the content object for reuse. Destroying the
    /// model also forgets the remembered prefab, so the next regeneration always rebuilds.
    /// </summary>
    private void DestroyDistrictType(float animationTime = 1f)
    {
        if (this.worldEntityHelperContentDistrictType != null)
        {
            this.worldEntityHelperContentDistrictType.LaunchAnimationGOTEffectIFN(animationTime, true, base.transform.position.y);
            this.worldEntityHelperContentDistrictType.Clear();
        }
        if (this.districtTypeObject != null)
        {
            UnityEngine.Object.DestroyImmediate(this.districtTypeObject);
            this.districtTypeObject = null;
            this.districtTypeObjectPrefab = null;
        }
    }

    /// <summary>
    /// Siege start or end changes the fences and the siege keys used to pick edge prefabs, so only
    /// separations are recomputed.
    /// </summary>
    private void City_CitySiegeChange(object sender, System.EventArgs e)
    {
        this.RegenerateDistrictSeparation(false, 2.5f);
    }

    /// <summary>
    /// A new owner can change the type model, every edge piece and the boundary color. Edges are
    /// force-rebuilt even where their type is unchanged.
    /// </summary>
    private void City_CityOwnerChange(object sender, System.EventArgs e)
    {
        this.CreateOrRegenerateDistrictTypeIFN(5f);
        this.RegenerateDistrictSeparation(true, 2.5f);
        if (this.cityBoundaryObject != null)
        {
            this.RegenerateCityBoundary();
        }
    }

    /// <summary>
    /// Road changes can turn a wall into a door or remove it, so the edges are recomputed.
    /// </summary>
    private void City_CityCadastralChange(object sender, System.EventArgs e)
    {
        this.RegenerateDistrictSeparation(false, 2.5f);
    }

    /// <summary>
    /// Adding or removing a district changes the boundary outline and the neighbour classification
    /// of the edges.
    /// </summary>
    private void City_CityDistrictCollectionChange(object sender, System.ComponentModel.CollectionChangeEventArgs args)
    {
        if (this.cityBoundaryObject != null)
        {
            this.RegenerateCityBoundary();
        }
        this.RegenerateDistrictSeparation(false, 2.5f);
    }

    /// <summary>
    /// Descriptor changes can change the mapped prefab; only the fids flag of the patch is
    /// invalidated here, not the 3D ones.
    /// </summary>
    private void District_DescriptorCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
    {
        this.CreateOrRegenerateDistrictTypeIFN(5f);
        this.RegenerateDistrictSeparation(false, 2.5f);
        this.InvalidatePatch(false, true);
    }

    /// <summary>
    /// Takes the same rebuild path as a descriptor change.
    /// </summary>
    private void District_LevelChanged(object sender, System.EventArgs e)
    {
        // every time the level is changes so the "mesh" type
        this.CreateOrRegenerateDistrictTypeIFN(5f);
        this.RegenerateDistrictSeparation(false, 2.5f);
        this.InvalidatePatch(false, true);
    }

    /// <summary>
    /// Only the district on the city's own tile builds the boundary, placed 0.03 units above this
    /// transform.
    /// </summary>
    private void CreateCityBoundaryIFN()
    {
        Cyrotor.Diagnostics.Assert(this.city != null && this.city == this.District.City);
        if (this.WorldPosition != this.city.WorldPosition)
        {
            return;
        }
        this.cityBoundaryObject = UnityEngine.Object.Instantiate(this.cityBoundaryPrefab);
        this.cityBoundaryObject.transform.parent = base.transform;
        this.cityBoundaryObject.transform.localPosition = new UnityEngine.Vector3(0f, 0.03f, 0f);
        this.RegenerateCityBoundary();
    }

    /// <summary>
    /// Recomputes the edge classification, then rebuilds siege fences and separation pieces. A
    /// separation piece is rebuilt only where its type differs from the previous call, unless
    /// forceRegeneration asks for all six.
    /// </summary>
    private void RegenerateDistrictSeparation(bool forceRegeneration, float animationTime = 2.5f)
    {
        Cyrotor.Unity.View.IViewService viewService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.View.IViewService>();
        WorldView worldView = viewService.CurrentView as WorldView;
        IWorldEntityMappingService worldEntityMappingService = worldView.CurrentWorldViewTechnique.GetService<IWorldEntityMappingService>();
        Cyrotor.Diagnostics.Assert(worldEntityMappingService != null);
        Cyrotor.Unity.Game.IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
        Cyrotor.Diagnostics.Assert(gameService != null);
        IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
        Cyrotor.Diagnostics.Assert(worldPositionningService != null);
        // After the swap, previous holds the last classification and the old previous array is
        // reused as the buffer for the new one.
        DistrictSeparationType[] swap = this.previousDistrictSeparationType;
        this.previousDistrictSeparationType = this.currentDistrictSeparationType;
        this.currentDistrictSeparationType = swap;
        WorldDistrict.FillDistrictSeparations(this.District, worldPositionningService, this.currentDistrictSeparationType);
        // This context carries the values the mapping service uses to choose prefabs; the siege
        // keys are registered only while the city is besieged.
        Cyrotor.Unity.Simulation.Advanced.InterpreterContext districtSeparationTypeInterpreterContext = new Cyrotor.Unity.Simulation.Advanced.InterpreterContext(this.District);
        bool isBesieged = this.District.City.BesiegingEmpire != null;
        // Starts true and turns false at the first non-privateer army in the city's region
        // carrying the besieger tag; armies elsewhere or without the tag are ignored.
        bool besiegedByPrivateersOnly = false;
        // Black stays the color when the city is not besieged.
        UnityEngine.Color factionColor = UnityEngine.Color.black;
        if (isBesieged)
        {
            districtSeparationTypeInterpreterContext.Register("BesiegingAffinityMapping", this.District.City.BesiegingEmpire.Faction.AffinityMapping.Name.ToString().Replace("AffinityMapping", string.Empty));
            districtSeparationTypeInterpreterContext.Register("BesiegingAffinity", this.District.City.BesiegingEmpire.Faction.Affinity.Name.ToString().Replace("Affinity", string.Empty));
            factionColor = this.District.City.BesiegingEmpire.Color;
            besiegedByPrivateersOnly = true;
            DepartmentOfDefense agency = this.District.City.BesiegingEmpire.GetAgency<DepartmentOfDefense>();
            foreach (Army army in agency.Armies)
            {
                short regionIndex = worldPositionningService.GetRegionIndex(army.WorldPosition);
                if (regionIndex != this.District.City.Region.Index)
                {
                    continue;
                }
                bool isBesieger = army.SimulationObject.Tags.Contains(DepartmentOfTheInterior.ArmyStatusBesiegerDescriptorName);
                if (!isBesieger)
                {
                    continue;
                }
                if (army.IsPrivateers)
                {
                    continue;
                }
                besiegedByPrivateersOnly = false;
                break;
            }
            // A privateer-only siege uses the fixed privateer keys and color instead of the
            // besieging empire's.
            if (besiegedByPrivateersOnly)
            {
                districtSeparationTypeInterpreterContext.Register("BesiegingAffinityMapping", "Privateers");
                districtSeparationTypeInterpreterContext.Register("BesiegingAffinity", "Privateers");
                factionColor = Game.PrivateersColor;
            }
        }
        for (int i = 0; i < 6; i++)
        {
            // Siege Fence
            if (isBesieged)
            {
                if (this.siegeFenceGameObjects == null)
                {
                    // Six slots, matching the edge arrays.
                    this.siegeFenceGameObjects = new UnityEngine.GameObject[6];
                }
                bool hasSeparation = this.currentDistrictSeparationType[i] == DistrictSeparationType.Battlement || this.currentDistrictSeparationType[i] == DistrictSeparationType.BattlementDoor || this.currentDistrictSeparationType[i] == DistrictSeparationType.CliffBattlement;
                // A fence is added only to an edge that has a wall and no fence yet; an existing
                // fence is kept for the rest of the siege.
                if (this.siegeFenceGameObjects[i] == null && hasSeparation)
                {
                    // (i + 5) % 6 is the edge before i around the hex; for example, edge 0 pairs
                    // with edge 5.
                    int previousIndex = (i + 5) % 6;
                    WorldPosition neighbourTile = worldPositionningService.GetNeighbourTile(this.district.WorldPosition, (WorldOrientation)i, 1);
                    WorldPosition previousNeighbourTile = worldPositionningService.GetNeighbourTile(this.district.WorldPosition, (WorldOrientation)previousIndex, 1);
                    UnityEngine.Vector3 position = base.transform.position;
                    float y = position.y;
                    float neighbourAltitude = this.GlobalPositionningService.GetAltitudeFromAbsoluteWorldPosition(this.GlobalPositionningService.GetAbsoluteWorldPosition2D(neighbourTile));
                    float previousNeighbourAltitude = this.GlobalPositionningService.GetAltitudeFromAbsoluteWorldPosition(this.GlobalPositionningService.GetAbsoluteWorldPosition2D(previousNeighbourTile));
                    UnityEngine.GameObject siegeObject = new UnityEngine.GameObject("WorldDistrict.Siege");
                    UnityEngine.GameObject firstSiegeFence = null;
                    UnityEngine.GameObject secondSiegeFence = null;
                    UnityEngine.GameObject banner = null;
                    bool previousHasSeparation = this.currentDistrictSeparationType[previousIndex] == DistrictSeparationType.Battlement || this.currentDistrictSeparationType[previousIndex] == DistrictSeparationType.BattlementDoor || this.currentDistrictSeparationType[previousIndex] == DistrictSeparationType.CliffBattlement;
                    // Fences are mapped only when both this edge and the previous one have walls.
                    // Otherwise the siege object stays empty but is still stored, so this edge is
                    // not retried until the siege ends.
                    if (hasSeparation && previousHasSeparation)
                    {
                        firstSiegeFence = worldEntityMappingService.Instantiate(this.District, "WorldDistrict.Siege", districtSeparationTypeInterpreterContext);
                        secondSiegeFence = worldEntityMappingService.Instantiate(this.District, "WorldDistrict.Siege", districtSeparationTypeInterpreterContext);
                    }
                    if (firstSiegeFence != null || secondSiegeFence != null)
                    {
                        // A banner is added only when at least one fence was mapped.
                        banner = worldEntityMappingService.Instantiate(this.District, "Banner", districtSeparationTypeInterpreterContext);
                    }
                    siegeObject.transform.parent = base.transform;
                    siegeObject.transform.localPosition = UnityEngine.Vector3.zero;
                    // The container is turned -60 degrees per edge index, so the same local
                    // offsets fit every edge.
                    siegeObject.transform.rotation = UnityEngine.Quaternion.AngleAxis(-60 * i, UnityEngine.Vector3.up);
                    // edgeOffset points two apothems along local x, the distance between
                    // neighbouring hex centers. edgeDirection also has length two apothems, since
                    // 0.5² + 0.866² = 1. The fences sit a quarter and three quarters along it,
                    // each raised to its neighbour tile's altitude relative to this tile.
                    UnityEngine.Vector3 edgeDirection = new UnityEngine.Vector3(-0.5f, 0f, -0.8660254f) * 2f * Cyrotor.Unity.Math.Hexagon.One.Apothem;
                    UnityEngine.Vector3 edgeOffset = new UnityEngine.Vector3(2f * Cyrotor.Unity.Math.Hexagon.One.Apothem, 0f, 0f);
                    if (firstSiegeFence != null)
                    {
                        firstSiegeFence.transform.parent = siegeObject.transform;
                        firstSiegeFence.transform.localPosition = edgeOffset + edgeDirection * 0.25f + new UnityEngine.Vector3(0f, neighbourAltitude - y, 0f);
                        firstSiegeFence.transform.localRotation = UnityEngine.Quaternion.AngleAxis(30f, UnityEngine.Vector3.up);
                    }
                    if (secondSiegeFence != null)
                    {
                        secondSiegeFence.transform.parent = siegeObject.transform;
                        secondSiegeFence.transform.localPosition = edgeOffset + edgeDirection * 0.75f + new UnityEngine.Vector3(0f, previousNeighbourAltitude - y, 0f);
                        secondSiegeFence.transform.localRotation = UnityEngine.Quaternion.AngleAxis(30f, UnityEngine.Vector3.up);
                    }
                    if (banner != null)
                    {
                        banner.transform.parent = siegeObject.transform;
                        banner.transform.localPosition = edgeOffset;
                        banner.transform.rotation = UnityEngine.Quaternion.identity;
                    }
                    // Tints every material of the fences and banner with the siege color.
                    WorldDistrict.SetFactionColor(siegeObject, factionColor);
                    this.siegeFenceGameObjects[i] = siegeObject;
                }
            }
            else if (this.siegeFenceGameObjects != null && this.siegeFenceGameObjects[i] != null)
            {
                UnityEngine.Object.DestroyImmediate(this.siegeFenceGameObjects[i]);
                this.siegeFenceGameObjects[i] = null;
            }
            // Battlement or separation
            if (this.currentDistrictSeparationType[i] != this.previousDistrictSeparationType[i] || forceRegeneration)
            {
                // The old piece fades over 1 s while the new one appears over animationTime.
                if (this.worldEntityHelperContentBattlement[i] != null)
                {
                    WorldEntityHelper.WorldEntityHelperContent worldEntityHelperContent = this.worldEntityHelperContentBattlement[i];
                    worldEntityHelperContent.LaunchAnimationGOTEffectIFN(1f, true, base.transform.position.y);
                    worldEntityHelperContent.Clear();
                    this.worldEntityHelperContentBattlement[i] = null;
                }
                if (this.battlementGameObjects[i] != null)
                {
                    UnityEngine.Object.DestroyImmediate(this.battlementGameObjects[i]);
                    this.battlementGameObjects[i] = null;
                }
                // None edges keep no content and no object.
                if (this.currentDistrictSeparationType[i] != DistrictSeparationType.None)
                {
                    if (this.worldEntityHelperContentBattlement[i] == null)
                    {
                        this.worldEntityHelperContentBattlement[i] = new WorldEntityHelper.WorldEntityHelperContent();
                    }
                    WorldEntityHelper.WorldEntityHelperContent worldEntityHelperContent = this.worldEntityHelperContentBattlement[i];
                    UnityEngine.GameObject separationObject = null;
                    // The edge type is registered as a string so the mapping service can pick a
                    // prefab per type; the key is overwritten for each edge.
                    districtSeparationTypeInterpreterContext.Register("DistrictSeparationType", this.currentDistrictSeparationType[i].ToString());
                    separationObject = worldEntityMappingService.Instantiate(this.District, "WorldDistrict.Separation", districtSeparationTypeInterpreterContext);
                    string objectAssetPath = this.WorldEntityMappingService.LastInstanciedObjectAssetPath();
                    this.battlementGameObjects[i] = separationObject;
                    this.currentDistrictSeparationType[i] = this.currentDistrictSeparationType[i];
                    if (separationObject != null)
                    {
                        Cyrotor.Diagnostics.Assert(objectAssetPath != null && objectAssetPath != string.Empty);
                        separationObject.transform.parent = base.transform;
                        separationObject.transform.localPosition = UnityEngine.Vector3.zero;
                        separationObject.transform.rotation = UnityEngine.Quaternion.AngleAxis(-60 * i, UnityEngine.Vector3.up);
                        // Uses the same naming rule as the type model, with 16 as the instance
                        // hint for every edge piece.
                        string name = (!(objectAssetPath == string.Empty)) ? objectAssetPath : ((string)this.District.Empire.Faction.Affinity.Name + "/" + separationObject.name);
                        WorldEntityHelper.CombinesMeshOrInstanciateIFP(name, separationObject, this.WorldPosition, 16, PrimitiveLayerMask.WorldDistrict, PrimitiveLayerMask.WorldDistrictFx, worldEntityHelperContent);
                        worldEntityHelperContent.LaunchAnimationGOTEffectIFN(animationTime, false, base.transform.position.y);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Redraws the hexagon outline around all district tiles of the city in the owning empire's
    /// color. Returns early if the boundary object lacks its renderer.
    /// </summary>
    private void RegenerateCityBoundary()
    {
        Cyrotor.Diagnostics.Assert(this.cityBoundaryObject != null);
        WorldAreaHexagonRenderer hexagonRenderer = this.cityBoundaryObject.GetComponent<WorldAreaHexagonRenderer>();
        Cyrotor.Diagnostics.Assert(hexagonRenderer != null);
        if (hexagonRenderer == null)
        {
            return;
        }
        Cyrotor.Diagnostics.Assert(this.city != null && this.city == this.District.City);
        UnityEngine.Color color = this.city.Empire.Color;
        List<WorldPosition> districtPositions = new List<WorldPosition>();
        foreach (District cityDistrict in this.city.Districts)
        {
            districtPositions.Add(cityDistrict.WorldPosition);
        }
        hexagonRenderer.SetColor(color);
        hexagonRenderer.SetWorldArea(districtPositions, this.city.WorldPosition, this.GlobalPositionningService);
        hexagonRenderer.SetMaterialSelectionStatus(false, true, true);
        hexagonRenderer.SetOnDestroyLaunchAutokillAnimation(0.5f);
    }

    /// <summary>
    /// Reacts only to boosters with a valid GUID and a name that target this city. The effect lives
    /// in a direct child named after the booster, which both finds it on Remove and prevents
    /// duplicates on Add.
    /// </summary>
    private void WorldDistrict_BoosterCollectionChange(object sender, BoosterCollectionChangeEventArgs e)
    {
        if (e.Booster == null)
        {
            return;
        }
        if (!e.Booster.GUID.IsValid || Cyrotor.StaticString.IsNullOrEmpty(e.Booster.Name))
        {
            return;
        }
        if (this.city == null || e.Booster.TargetGUID != this.city.GUID)
        {
            return;
        }
        Transform transform = base.transform.FindChild((string)e.Booster.Name);
        switch (e.Action)
        {
            case BoosterCollectionChangeAction.Add:
                if (transform == null && this.WorldEntityMappingService != null)
                {
                    GameObject gameObject = this.WorldEntityMappingService.Instantiate(e.Booster, "WorldBooster", null);
                    if (gameObject != null)
                    {
                        gameObject.name = (string)e.Booster.Name;
                        gameObject.transform.parent = this.Transform;
                        gameObject.transform.localPosition = Vector3.zero;
                        gameObject.transform.localRotation = Quaternion.identity;
                    }
                }
                break;
            case BoosterCollectionChangeAction.Remove:
                if (transform != null)
                {
                    // With particles and a DestroyObjectOnParticlesExhaustion component, emission
                    // is turned off and the object is left in place. Otherwise the object is
                    // destroyed at once.
                    ParticleSystem[] particleSystems = transform.gameObject.GetComponentsInChildren<ParticleSystem>();
                    if (particleSystems != null && particleSystems.Length > 0)
                    {
                        DestroyObjectOnParticlesExhaustion objectOnParticlesExhaustion = transform.GetComponent<DestroyObjectOnParticlesExhaustion>();

                        if (objectOnParticlesExhaustion != null)
                        {
                            for (int k = 0; k < particleSystems.Length; k++)
                            {
                                ParticleSystem.EmissionModule module = particleSystems[k].emission;
                                module.enabled = false;
                            }
                            break;
                        }
                    }
                    GameObject.DestroyImmediate(transform.gameObject);
                }
                break;
        }
    }

    /// <summary>
    /// Yields the bound district, or null after Release; converting a null WorldDistrict throws.
    /// </summary>
    public static implicit operator District(WorldDistrict worldDistrict)
    {
        return worldDistrict.District;
    }

    /// <summary>
    /// Exposes this entity's Transform to the culling system.
    /// </summary>
    UnityEngine.Transform IWorldEntityWithCulling.Transform
    {
        get
        {
            return this.Transform;
        }
    }
}
