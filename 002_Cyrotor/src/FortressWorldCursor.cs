/*
 * A world cursor for a fortress. When it is activated with a Fortress among its parameters, it
 * accepts the fortress only if the active player's empire occupies it. It then calls Focus on the
 * fortress and builds a WorldArea from the fortress tile and its facility tiles in the same
 * region. It draws a boundary mesh and instanced hex fids over that area. Services come from
 * GameChange and WorldViewTechniqueChange, and activation needs them in place. Deactivation, or a
 * null game, destroys the boundary object and its mesh, clears the fid content and drops the
 * fortress.
 */
using System;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

public class FortressWorldCursor : WorldCursor
{
    /// <summary>
    /// Instance of the city boundary prefab, parented under the fortress's point-of-interest
    /// object; created once per activation and destroyed together with its mesh on deactivation or
    /// game unload.
    /// </summary>
    private UnityEngine.GameObject fortressBoundaryObject;
    /// <summary>
    /// Holds the instanced fid meshes drawn over the area; a non-null value means they are already
    /// built, so CreateFortressHexFidsIFN returns early.
    /// </summary>
    private WorldEntityHelper.WorldEntityHelperContent worldEntityHelperContent;
    public FortressWorldCursor()
	{
	}

    /// <summary>
    /// Taken from the activation parameters and set back to null on deactivation or when the game
    /// goes away.
    /// </summary>
    public Fortress Fortress
    {
        get;
        private set;
    }
    [Cyrotor.Unity.Framework.AncillaryAttribute]
    protected IPlayerControllerRepositoryService PlayerControllerRepositoryService
    {
        get;
        private set;
    }
    [Cyrotor.Unity.Framework.AncillaryAttribute]
    protected IResourceRendererService ResourceRendererService
    {
        get;
        private set;
    }
    [Cyrotor.Unity.Framework.AncillaryAttribute]
    private IWorldEntityFactoryService WorldEntityFactoryService
    {
        get;
        set;
    }
    [Cyrotor.Unity.Framework.AncillaryAttribute]
    private IWorldPositionningService WorldPositionningService
    {
        get;
        set;
    }
    /// <summary>
    /// Tiles that the boundary and the fids are drawn over; built on activation and reset to null
    /// on deactivation.
    /// </summary>
    private WorldArea WorldArea 
    { 
        get; 
        set; 
    }


    /// <summary>
    /// Returns true only when both arguments are non-null, the fortress is occupied, and the
    /// occupant's Index equals the empire's Index; an unoccupied fortress or one held by another
    /// empire gives false.
    /// </summary>
    public static bool CheckWhetherCanSelectOccupiedFortress(Empire empire, Fortress fortress)
    {
        if (empire != null && fortress != null && fortress.IsOccupied)
        {
            if (fortress.Occupant.Index == empire.Index)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// The static SelectedRegion is cleared only when the base cursor reports that the cancel was
    /// handled.
    /// </summary>
    public override bool HandleCancelRequest()
    {
        bool isCancelled = base.HandleCancelRequest();
        if (isCancelled)
        {
            WorldCursor.SelectedRegion = null;
        }
        return isCancelled;
    }
	#region IService

	/// <summary>
	/// A non-null game supplies the services used on activation; a null game releases them and
	/// tears down any visuals still alive.
	/// </summary>
	protected override void GameChange(IGame game)
	{
		base.GameChange(game);
        if (game != null)
        {
            this.PlayerControllerRepositoryService = game.Services.GetService<IPlayerControllerRepositoryService>();
            if (this.PlayerControllerRepositoryService == null)
            {
                Diagnostics.LogError("Invalid null player controller repository service.");
            }
            this.WorldPositionningService = game.Services.GetService<IWorldPositionningService>();
        }
		else
        {
            this.PlayerControllerRepositoryService = null;
            if (this.fortressBoundaryObject != null)
            {
                // The mesh is detached from the filter and destroyed explicitly, because
                // destroying the GameObject alone does not destroy the Mesh it references; the
                // true argument lets DestroyImmediate remove assets too.
                UnityEngine.MeshFilter meshFilter = this.fortressBoundaryObject.GetComponent<UnityEngine.MeshFilter>();
                if (meshFilter != null)
                {
                    UnityEngine.Mesh mesh = meshFilter.mesh;
                    meshFilter.mesh = null;
                    UnityEngine.Object.DestroyImmediate(mesh, true);
                }
                UnityEngine.Object.DestroyImmediate(this.fortressBoundaryObject);
                this.fortressBoundaryObject = null;
            }
            if (this.worldEntityHelperContent != null)
            {
                this.worldEntityHelperContent.Clear();
                this.worldEntityHelperContent = null;
            }
            if (this.Fortress != null)
            {
                this.Fortress = null;
            }
        }
            
    }

	protected override void OnCursorActivate(bool activate, params object[] parameters)
	{
		base.OnCursorActivate(activate, parameters);
		if (activate)
        {
		    // ActivePlayerController is read just below, so the repository service must be present
		    // before activation.
		    Diagnostics.Assert(this.PlayerControllerRepositoryService != null);
            // The previous fortress is dropped first, so a parameter list with no Fortress leaves
            // it null and the occupancy check then fails.
            if (this.Fortress != null)
            {
                this.Fortress = null;
            }
            if (parameters != null)
            {
                // GetType() must equal typeof(Fortress) exactly, so an instance of a derived type
                // is not picked up.
                this.Fortress = (parameters.FirstOrDefault((object iterator) => iterator != null && iterator.GetType() == typeof(Fortress)) as Fortress);
            }
            // A fortress that is not held by the active empire stops activation here, before any
            // focus, area or visuals are built.
            if (!CheckWhetherCanSelectOccupiedFortress((Empire)this.PlayerControllerRepositoryService.ActivePlayerController.Empire, this.Fortress))
            {
                Diagnostics.LogWarning("Cannot select this fortress...");
                return;
            }
            else
            {
                Focus(this.Fortress, false);
                // The territory area is built only when the renderer exists and the occupant is
                // the active empire; otherwise the one-tile fallback below is used.
                if (this.ResourceRendererService != null && this.Fortress.Occupant == this.PlayerControllerRepositoryService.ActivePlayerController.Empire)
                {
                    this.ResourceRendererService.Clear();
                    if (this.WorldPositionningService != null)
                    {
                        // The fortress tile is added first, then each non-null facility whose
                        // position is valid and lies in the fortress's region. For example, three
                        // facilities with one in a neighbouring region yield three positions: the
                        // fortress and two facilities.
                        ResourceRendererService.Add(this.Fortress.WorldPosition);
                        for (int j = 0; j < this.Fortress.Facilities.Count; j++)
                        {
                            if (this.Fortress.Facilities[j] == null)
                            {
                                continue;
                            }
                            WorldPosition worldPosition2 = this.Fortress.Facilities[j].WorldPosition;
                            if (worldPosition2.IsValid && this.WorldPositionningService.GetRegionIndex(worldPosition2) == this.Fortress.Region.Index)
                            {
                                this.ResourceRendererService.Add(worldPosition2);
                            }
                        }
                        // FromPositionsToWorldArea may give null, which the checks below cover.
                        this.WorldArea = this.ResourceRendererService.FromPositionsToWorldArea();
                    }
                    if (this.WorldArea == null)
                    {
                        this.WorldArea = new WorldArea(new WorldPosition[]
                        {
                            this.Fortress.WorldPosition
                        });
                    }
                }
                // This fallback also applies when no resource renderer is available, so the
                // boundary and fids below always receive a non-null area.
                if (this.WorldArea == null)
                {
                    this.WorldArea = new WorldArea(new WorldPosition[]
                    {
                        this.Fortress.WorldPosition
                    });
                }
                // Both builders assert a non-null Fortress and WorldArea, so they run only after
                // the area is settled.
                this.CreateFortressBoundaryIFN();
                this.CreateFortressHexFidsIFN();
            }
        }
        else
        {
            // Deactivation mirrors the null-game teardown and also clears the renderer's positions
            // and the area.
            if (this.fortressBoundaryObject != null)
            {
                UnityEngine.MeshFilter meshFilter = this.fortressBoundaryObject.GetComponent<UnityEngine.MeshFilter>();
                if (meshFilter != null)
                {
                    UnityEngine.Mesh mesh = meshFilter.mesh;
                    meshFilter.mesh = null;
                    UnityEngine.Object.DestroyImmediate(mesh, true);
                }
                UnityEngine.Object.DestroyImmediate(this.fortressBoundaryObject);
                this.fortressBoundaryObject = null;
            }
            if (this.worldEntityHelperContent != null)
            {
                this.worldEntityHelperContent.Clear();
                this.worldEntityHelperContent = null;
            }
            if (this.ResourceRendererService != null)
            {
                this.ResourceRendererService.Clear();
            }
            if (this.Fortress != null)
            {
                this.Fortress = null;
            }
            this.WorldArea = null;
        }
    }

	/// <summary>
	/// The resource renderer and entity factory belong to the view technique, so they are refetched
	/// whenever it changes and nulled when it goes away.
	/// </summary>
	protected override void WorldViewTechniqueChange(WorldViewTechnique technique)
	{
		base.WorldViewTechniqueChange(technique);
        if (technique != null)
        {
            this.ResourceRendererService = technique.Services.GetService<IResourceRendererService>();
            this.WorldEntityFactoryService = technique.Services.GetService<IWorldEntityFactoryService>();
        }
        else
        {
            this.ResourceRendererService = null;
            this.WorldEntityFactoryService = null;
        }
	}

	#endregion

    /// <summary>
    /// Does nothing without the entity factory or when a boundary already exists. It loads the
    /// boundary prefab from Resources and parents it 0.03 units above the fortress's
    /// point-of-interest object. It then feeds the hexagon renderer the area tiles, centred on the
    /// fortress position.
    /// </summary>
    private void CreateFortressBoundaryIFN()
    {
        Diagnostics.Assert(this.Fortress != null);
        Diagnostics.Assert(this.WorldArea != null);
        if (WorldEntityFactoryService == null)
        {
            return;
        }
        else if (fortressBoundaryObject == null)
        {
            UnityEngine.Object original = UnityEngine.Resources.Load("Prefabs/Cities/CityBoundary");
            if (original != null)
            {
                fortressBoundaryObject = UnityEngine.Object.Instantiate(original) as UnityEngine.GameObject;
                if (fortressBoundaryObject != null)
                {
                    Diagnostics.Assert(GlobalPositionningService != null);
                    Diagnostics.Assert(WorldPositionningService != null);
                    UnityEngine.GameObject pointOfInterestObject = null;
                    if (WorldEntityFactoryService.TryGetValue(Fortress.PointOfInterest.GUID, out pointOfInterestObject))
                    {
                        fortressBoundaryObject.transform.parent = pointOfInterestObject.transform;
                        fortressBoundaryObject.transform.localPosition = new UnityEngine.Vector3(0f, 0.03f, 0f);
                        WorldAreaHexagonRenderer hexagonRenderer = fortressBoundaryObject.GetComponent<WorldAreaHexagonRenderer>();
                        Diagnostics.Assert(hexagonRenderer != null);
                        if (hexagonRenderer == null)
                        {
                            return;
                        }
                        // The boundary uses the occupant's colour, or grey when there is no
                        // occupant.
                        UnityEngine.Color color = (this.Fortress.Occupant == null) ? UnityEngine.Color.grey : this.Fortress.Occupant.Color;
                        hexagonRenderer.SetColor(color);
                        hexagonRenderer.SetWorldArea(WorldArea.WorldPositions, Fortress.WorldPosition, GlobalPositionningService);
                        hexagonRenderer.SetMaterialSelectionStatus(false, true, true);
                        hexagonRenderer.SetOnDestroyLaunchAutokillAnimation(0.5f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds the instanced fid meshes once per activation. It returns early if they already exist,
    /// if the current technique is not a DefaultWorldViewTechnique, if the point-of-interest object
    /// is missing, if no WorldPatch is among its ancestors, or if the patch has no terrain
    /// renderer.
    /// </summary>
    private void CreateFortressHexFidsIFN()
    {
        if (worldEntityHelperContent!=null)
        {
            return;
        }
        
        WorldView worldView = base.ViewService.CurrentView as WorldView;
        DefaultWorldViewTechnique defaultWorldViewTechnique = worldView.CurrentWorldViewTechnique as DefaultWorldViewTechnique;
        if (defaultWorldViewTechnique == null)
        {
            return;
        }
        
        UnityEngine.GameObject pointOfInterestObject = null;
        if (!WorldEntityFactoryService.TryGetValue(Fortress.PointOfInterest.GUID, out pointOfInterestObject))
        {
            return;
        }
        WorldPatch worldPatch = null;
        // Walks up from the parent of the point-of-interest object until a WorldPatch component is
        // found or the root is passed.
        for (UnityEngine.Transform transform = pointOfInterestObject.transform.parent; worldPatch == null && transform != null; transform = transform.parent)
        {
            worldPatch = transform.GetComponent<WorldPatch>();
        }
        if (worldPatch == null)
        {
            return;
        }
        AbstractTerrainPatchRenderer abstractTerrainPatchRenderer = null;
        bool patchRenderer = worldPatch.TryGetPatchRenderer<AbstractTerrainPatchRenderer>(out abstractTerrainPatchRenderer);
        if (!patchRenderer || abstractTerrainPatchRenderer == null)
        {
            return;
        }
        worldEntityHelperContent = new WorldEntityHelper.WorldEntityHelperContent();
        // Two blocks on the Fids layer with different per-instance layouts are created; both are
        // passed by ref to SpawnOnePrefab for every tile.
        InstanciedMeshBlock orCreateInstanciedMeshBlock = worldEntityHelperContent.GetOrCreateInstanciedMeshBlock(defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders, PrimitiveLayerMask.Fids, InstanciedMeshHelpers.PositionForwardScaleZPixelsPerInstance);
        InstanciedMeshBlock orCreateInstanciedMeshBlock2 = worldEntityHelperContent.GetOrCreateInstanciedMeshBlock(defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders, PrimitiveLayerMask.Fids, InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance);
        for (int k = 0; k < WorldArea.WorldPositions.Count; k++)
        {
            // The absolute 2D position is made patch-local by subtracting the patch offset; a tile
            // at x = 105 in a patch with OffsetX = 100 is spawned at x = 5.
            UnityEngine.Vector3 absoluteWorldPosition2D = abstractTerrainPatchRenderer.GlobalPositionningService.GetAbsoluteWorldPosition2D(WorldArea.WorldPositions[k]);
            absoluteWorldPosition2D.x -= abstractTerrainPatchRenderer.OffsetX;
            absoluteWorldPosition2D.z -= abstractTerrainPatchRenderer.OffsetZ;
            InstancingHelper.SpawnOnePrefab(abstractTerrainPatchRenderer, defaultWorldViewTechnique, defaultWorldViewTechnique.HxTechniqueGraphicData.AllResourceFidsGraphicDatas.CityExploitationHexaData, absoluteWorldPosition2D, WorldArea.WorldPositions[k].Row, WorldArea.WorldPositions[k].Column, null, PrimitiveLayerMask.Fids, ref orCreateInstanciedMeshBlock, PrimitiveLayerMask.Fids, ref orCreateInstanciedMeshBlock2, false, 0, 0);
        }
        // The blocks are closed against the patch renderer before Show makes the content visible.
        worldEntityHelperContent.CloseInstanciedMeshBlockIFN(abstractTerrainPatchRenderer);
        worldEntityHelperContent.Show();

    }
}
