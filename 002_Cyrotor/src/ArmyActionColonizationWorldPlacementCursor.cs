/*
 * Lets the player pick the map tile where the selected army will found a city, and turns that pick
 * into an order. Activation reads the army action from the parameters, builds one preview for the
 * centre tile and six for its neighbours, and subscribes to army and highlight events. Each change
 * of the highlighted tile re-checks the colonisation rules, paths the army there through
 * GeneratePath, places and tints the previews, and highlights the exploitable tiles of the region.
 * A qualifying left click calls ValidatePath, which posts a go-to-and-colonise or in-place
 * colonise order, and then leaves the cursor. Deactivation undoes the subscriptions, the path
 * renders and the hex-grid preference.
 */
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.Tooltips;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Presentation;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Simulation.Error;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.View;
using Cyrotor.WorldGenerator.Embedded;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A subclass can override ValidatePath to post a different order while reusing all the preview,
/// path and highlight logic.
/// </summary>
public class ArmyActionColonizationWorldPlacementCursor : ArmyActionWorldCursor, IWorldPlacementCursorWithCaption
{
    /// <summary>
    /// Area last added to the resource renderer: the highlighted tile grown once by the world
    /// parameters. It is kept so the next highlight change can remove it before anything new is
    /// added.
    /// </summary>
    protected WorldArea worldArea;
    /// <summary>
    /// Mouse cursor key that is added only when the highlighted tile passes every check. It is
    /// removed at the start of each highlight change.
    /// </summary>
    protected static readonly StaticString ValidPlacementMouseCursorKey = "ValidPlacementPosition";
    /// <summary>
    /// Agency of the army's empire that answers CanColonizeRegion. It is set on activation and
    /// cleared when the game goes away; while it is null, every highlighted tile is treated as
    /// invalid.
    /// </summary>
    protected DepartmentOfTheInterior departmentOfTheInterior;

    /// <summary>
    /// Turns off the base cursor's back-on-left-click and selection behaviour, so a left click is
    /// handled by OnCursorClick as a placement.
    /// </summary>
    public ArmyActionColonizationWorldPlacementCursor()
    {
        this.IsAbleToBackOnLeftClick = false;
        base.AllowSelection = false;
    }

    /// <summary>
    /// Caption text key shown with this placement cursor.
    /// </summary>
    string IWorldPlacementCursorWithCaption.CaptionText
    {
        get { return "%ArmyColonizationCursorCaption"; }
    }

    /// <summary>
    /// The ancillary services are filled by GameChange (from the game) or by
    /// WorldViewTechniqueChange (from the view technique), and are set back to null when those go
    /// away.
    /// </summary>
    [Ancillary]
    protected IGameEntityRepositoryService GameEntityRepositoryService { get; private set; }

    [Ancillary]
    protected IPathfindingService PathfindingService { get; private set; }

    [Ancillary]
    protected IPathRendererService PathRendererService { get; private set; }

    [Ancillary]
    protected IPlayerControllerRepositoryService PlayerControllerRepositoryService { get; private set; }

    [Ancillary]
    protected IResourceRendererService ResourceRendererService { get; private set; }

    [Ancillary]
    protected IWorldPositionningService WorldPositionningService { get; private set; }

    [Ancillary]
    protected IWorldEntityMappingService WorldEntityMappingService { get; private set; }
    
    /// <summary>
    /// Preview placed on the highlighted centre tile. It is cloned once from a mapped template on
    /// activation, reused across activations, and destroyed only when the game is cleared.
    /// </summary>
    protected UnityEngine.GameObject DistrictTypeCityCenterCursor { get; set; }

    /// <summary>
    /// Six previews, indexed by WorldOrientation values 0 to 5, one for each neighbour of the
    /// centre tile.
    /// </summary>
    protected UnityEngine.GameObject[] DistrictTypeExploitationCursors { get; set; }

    /// <summary>
    /// Highlighted tile that the last preview path was generated for. It is reset to
    /// WorldPosition.Invalid after a click has been validated.
    /// </summary>
    protected WorldPosition LastHighlightedWorldPosition { get; set; }

    /// <summary>
    /// Path previewed from the army to the highlighted tile. GeneratePath builds it, and
    /// ValidatePath uses it for the go-to order. It is created on activation and nulled on
    /// deactivation.
    /// </summary>
    protected WorldPath TemporaryWorldPath { get; set; }

    /// <summary>
    /// The army's own path, re-rendered on each WorldPathChange so the army's current route stays
    /// drawn.
    /// </summary>
    protected WorldPath WorldPath { get; set; }

    /// <summary>
    /// When a game is set, this fetches the game services. When the game is cleared, it drops those
    /// services and destroys the preview objects, so a later activation rebuilds them from
    /// templates.
    /// </summary>
    protected override void GameChange(IGame game)
    {
        base.GameChange(game);
        if (game != null)
        {
            this.WorldPositionningService = game.Services.GetService<IWorldPositionningService>();
            this.PathfindingService = game.Services.GetService<IPathfindingService>();
            this.GameEntityRepositoryService = game.Services.GetService<IGameEntityRepositoryService>();
            this.PlayerControllerRepositoryService = game.Services.GetService<IPlayerControllerRepositoryService>();
        }
        else
        {
            this.WorldPositionningService = null;
            this.PathfindingService = null;
            this.GameEntityRepositoryService = null;
            this.PlayerControllerRepositoryService = null;
            this.departmentOfTheInterior = null;
            // Previews are Unity objects and must be destroyed explicitly. Nulling the fields
            // makes OnCursorActivate create fresh ones.
            if (this.DistrictTypeCityCenterCursor != null)
            {
                UnityEngine.Object.Destroy(this.DistrictTypeCityCenterCursor);
                this.DistrictTypeCityCenterCursor = null;
            }
            if (this.DistrictTypeExploitationCursors != null)
            {
                for (int i = 0; i < this.DistrictTypeExploitationCursors.Length; i++)
                {
                    if (this.DistrictTypeExploitationCursors[i] != null)
                    {
                        UnityEngine.Object.Destroy(this.DistrictTypeExploitationCursors[i]);
                        this.DistrictTypeExploitationCursors[i] = null;
                    }
                }
                this.DistrictTypeExploitationCursors = null;
            }
            this.TemporaryWorldPath = null;
            this.WorldPath = null;
            this.Army = null;
        }
    }

    /// <summary>
    /// Needs an ArmyAction among the parameters; without one, the cursor goes back at once. It also
    /// reads Army, which must already be set at this point, to reach the empire's agency and to
    /// subscribe to the army's events.
    /// </summary>
    protected override void OnCursorActivate(params object[] parameters)
    {
        base.OnCursorActivate(parameters);
        if (parameters != null)
        {
            // Takes the first parameter that is an ArmyAction and ignores the others. If
            // parameters is null, the ArmyAction already held is kept.
            this.ArmyAction = (parameters.FirstOrDefault((object iterator) => iterator is ArmyAction) as ArmyAction);
        }
        if (this.ArmyAction == null)
        {
            this.Back();
            return;
        }
        this.departmentOfTheInterior = this.Army.Empire.GetAgency<DepartmentOfTheInterior>();
        // A path object must exist before GeneratePath builds into it and before InvalidPath
        // clears it.
        this.TemporaryWorldPath = new WorldPath();
        // Previews a path to whatever tile is highlighted when the cursor is activated.
        this.GeneratePath();
        this.Army.WorldPathChange += this.Army_WorldPathChange;
        this.Army.WorldPositionChange += this.Army_WorldPositionChange;
        // Highlight tracking is wired only when a resource renderer exists, because the handler
        // draws through it.
        if (this.ResourceRendererService != null)
        {
            this.ResourceRendererService.Clear();
            this.ResourceRendererService.SetHighlightRegion(-1);
            WorldCursor.HighlightedWorldPositionChange += this.WorldCursor_HighlightedWorldPositionChange;
        }
        // Templates are resolved only for a preview set that is missing, so previews survive
        // between activations within the same game.
        if (this.DistrictTypeCityCenterCursor == null || this.DistrictTypeExploitationCursors == null)
        {
            InterpreterContext interpreterContext = new InterpreterContext(this.Army.Empire);
            // GetType returns the runtime type, so a subclass such as the resettle cursor looks up
            // mapping entries under its own class name.
            interpreterContext.Register("PlacementCursorClass", base.GetType().ToString());
            string affinityMappingPrefix = "AffinityMapping";
            string affinityMappingName = this.Army.Empire.Faction.AffinityMapping.Name;
            // Strips the prefix from the name: for example, a mapping named AffinityMappingFoo is
            // registered as Foo.
            if (affinityMappingName.StartsWith(affinityMappingPrefix))
            {
                affinityMappingName = affinityMappingName.Substring(affinityMappingPrefix.Length);
            }
            interpreterContext.Register(affinityMappingPrefix, affinityMappingName);
            if (this.DistrictTypeCityCenterCursor == null)
            {
                // The mapping returns an instance that is used only as a template: it is cloned
                // for the preview and then destroyed.
                GameObject cityCenterCursorTemplate = this.WorldEntityMappingService.Instantiate(null, "PlacementCursor", interpreterContext);
                if (cityCenterCursorTemplate != null)
                {
                    this.DistrictTypeCityCenterCursor = UnityEngine.Object.Instantiate<GameObject>(cityCenterCursorTemplate);
                    if (this.DistrictTypeCityCenterCursor != null)
                    {
                        this.DistrictTypeCityCenterCursor.SetActive(false);
                    }
                    UnityEngine.Object.Destroy(cityCenterCursorTemplate);
                }
            }
            if (this.DistrictTypeExploitationCursors == null)
            {
                // The same lookup, with _Exploitation appended to the class name, selects the
                // template for the neighbour previews.
                interpreterContext.Register("PlacementCursorClass", base.GetType().ToString() + "_Exploitation");
                GameObject exploitationCursorTemplate = this.WorldEntityMappingService.Instantiate(null, "PlacementCursor", interpreterContext);
                if (exploitationCursorTemplate != null)
                {
                    // One hidden clone per neighbour orientation; each stays inactive until a
                    // valid tile is highlighted.
                    this.DistrictTypeExploitationCursors = new GameObject[6];
                    for (int i = 0; i < 6; i++)
                    {
                        this.DistrictTypeExploitationCursors[i] = UnityEngine.Object.Instantiate<GameObject>(exploitationCursorTemplate);
                        if (this.DistrictTypeExploitationCursors[i] != null)
                        {
                            this.DistrictTypeExploitationCursors[i].SetActive(false);
                        }
                    }
                    UnityEngine.Object.Destroy(exploitationCursorTemplate);
                }
            }
        }
        // Shows the hex grid while placing; OnCursorDeactivate turns it off again.
        GameManager.Preferences.GameplayGraphicOptions.DisplayHexaGridForPlacementCursor = true;
    }

    /// <summary>
    /// Unparents and hides the previews instead of destroying them, so the next activation reuses
    /// them. It also removes both path renders and unsubscribes from the army before running the
    /// base deactivation.
    /// </summary>
    protected override void OnCursorDeactivate()
    {
        if (this.ResourceRendererService != null)
        {
            this.ResourceRendererService.Clear();
            this.ResourceRendererService.SetHighlightRegion(-1);
            WorldCursor.HighlightedWorldPositionChange -= this.WorldCursor_HighlightedWorldPositionChange;
        }
        if (this.DistrictTypeCityCenterCursor != null)
        {
            this.DistrictTypeCityCenterCursor.transform.parent = null;
            this.DistrictTypeCityCenterCursor.SetActive(false);
        }
        if (this.DistrictTypeExploitationCursors != null)
        {
            for (int i = 0; i < 6; i++)
            {
                if (this.DistrictTypeExploitationCursors[i] != null)
                {
                    this.DistrictTypeExploitationCursors[i].transform.parent = null;
                    this.DistrictTypeExploitationCursors[i].SetActive(false);
                }
            }
        }
        if (this.PathRendererService != null)
        {
            if (this.TemporaryWorldPath != null)
            {
                // Nulling the paths after removing them means the next activation creates a new
                // preview path, and Army_WorldPathChange has no stale path to remove.
                this.PathRendererService.RemovePath(this.TemporaryWorldPath);
                this.TemporaryWorldPath = null;
            }
            if (this.WorldPath != null)
            {
                this.PathRendererService.RemovePath(this.WorldPath);
                this.WorldPath = null;
            }
        }
        if (this.Army != null)
        {
            this.Army.WorldPathChange -= this.Army_WorldPathChange;
            this.Army.WorldPositionChange -= this.Army_WorldPositionChange;
        }
        GameManager.Preferences.GameplayGraphicOptions.DisplayHexaGridForPlacementCursor = false;
        base.OnCursorDeactivate();
    }

    /// <summary>
    /// Only left clicks act. A click proceeds when there is no preview path, when the army's own
    /// tile is highlighted, or when the highlighted tile is the preview path's destination;
    /// otherwise it is ignored and the cursor stays active.
    /// </summary>
    protected override void OnCursorClick(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
    {
        base.OnCursorClick(mouseButton, cursorTargets);
        if (mouseButton != MouseButton.Left)
        {
            return;
        }
        if (this.TemporaryWorldPath != null && this.Army.WorldPosition != WorldCursor.HighlightedWorldPosition && this.TemporaryWorldPath.Destination != WorldCursor.HighlightedWorldPosition)
        {
            return;
        }
        // Back leaves the cursor whether or not ValidatePath posted an order.
        this.ValidatePath();
        this.Back();
    }

    /// <summary>
    /// The resource renderer, entity mapping and path renderer come from the active world view and
    /// are replaced whenever it changes.
    /// </summary>
    protected override void WorldViewTechniqueChange(WorldViewTechnique technique)
    {
        base.WorldViewTechniqueChange(technique);
        if (technique != null)
        {
            this.ResourceRendererService = technique.Services.GetService<IResourceRendererService>();
            this.WorldEntityMappingService = technique.GetService<IWorldEntityMappingService>();
            this.PathRendererService = technique.GetService<IPathRendererService>();
        }
        else
        {
            this.ResourceRendererService = null;
            this.WorldEntityMappingService = null;
            this.PathRendererService = null;
        }
    }

    /// <summary>
    /// Runs on every highlight change. It first clears the previous feedback (the mouse cursor key,
    /// the area and the region highlight). It then checks, in order, that the tile is valid, that
    /// the agency is known, that the region can be colonised by this action, and that the tile is
    /// accepted and explored. Any failure clears the path and hides all previews. On success it
    /// paths the army to the tile, places and tints the previews, and highlights the exploitable
    /// tiles of the region.
    /// </summary>
    protected void WorldCursor_HighlightedWorldPositionChange(object sender, HighlightedWorldPositionChangeEventArgs e)
    {
        this.RemoveMouseCursorKeyIFN(ArmyActionColonizationWorldPlacementCursor.ValidPlacementMouseCursorKey);
        if (this.worldArea != null)
        {
            this.ResourceRendererService.Remove(this.worldArea);
        }
        this.ResourceRendererService.SetHighlightRegion(-1);
        if (!e.WorldPosition.IsValid)
        {
            this.InvalidPath(true);
            return;
        }
        if (this.departmentOfTheInterior == null)
        {
            this.InvalidPath(true);
            return;
        }
        if (!this.departmentOfTheInterior.CanColonizeRegion(e.WorldPosition, this.ArmyAction, true))
        {
            this.InvalidPath(true);
            return;
        }
        Region region = this.WorldPositionningService.GetRegion(e.WorldPosition);
        // Highlights the whole region that contains the tile under the cursor.
        this.ResourceRendererService.SetHighlightRegion(region.Index);
        bool isCenterAccepted = false;
        bool isCenterConstructible = false;
        bool isCenterExplored = false;
        // Acceptance only checks that the tile maps to a valid position, so being explored by the
        // empire is added here. Constructibility does not block the placement; it only changes the
        // centre preview's tint and hides the neighbour previews.
        isCenterAccepted = this.AcceptDistrictTypeCenter(e.WorldPosition, out isCenterConstructible, out isCenterExplored);
        isCenterAccepted &= isCenterExplored;
        if (isCenterAccepted)
        {
            // Adds the centre tile to the resource display.
            this.ResourceRendererService.Add(e.WorldPosition);
        }
        else
        {
            this.InvalidPath(true);
            return;
        }
        this.GeneratePath();
        if (this.DistrictTypeCityCenterCursor != null)
        {
            // A tile without a world patch cannot host the preview, so the placement is treated as
            // invalid.
            WorldPatch worldPatch = this.GlobalPositionningService.GetWorldPatch(WorldCursor.HighlightedWorldPosition);
            if (worldPatch == null)
            {
                this.InvalidPath(true);
                return;
            }
            this.DistrictTypeCityCenterCursor.SetActive(true);
            this.DistrictTypeCityCenterCursor.transform.parent = worldPatch.RootedTransform;
            this.DistrictTypeCityCenterCursor.transform.position = this.GlobalPositionningService.Get3DPosition(WorldCursor.HighlightedWorldPosition);
            // Each material can carry two source tints. _TintColor0 is copied into _TintColor when
            // the centre is constructible, and _TintColor1 when it is not. A material lacking the
            // chosen source keeps its current tint.
            Renderer[] cityCenterCursorRenderers = this.DistrictTypeCityCenterCursor.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < cityCenterCursorRenderers.Length; i++)
            {
                if (isCenterConstructible)
                {
                    if (cityCenterCursorRenderers[i].material.HasProperty("_TintColor0"))
                    {
                        Color constructibleTint = cityCenterCursorRenderers[i].material.GetColor("_TintColor0");
                        cityCenterCursorRenderers[i].material.SetColor("_TintColor", constructibleTint);
                    }
                }
                else if (cityCenterCursorRenderers[i].material.HasProperty("_TintColor1"))
                {
                    Color blockedTint = cityCenterCursorRenderers[i].material.GetColor("_TintColor1");
                    cityCenterCursorRenderers[i].material.SetColor("_TintColor", blockedTint);
                }
            }
        }
        if (this.DistrictTypeExploitationCursors != null)
        {
            // j walks the six orientations; preview j sits on the neighbour one tile away in
            // direction (WorldOrientation)j.
            for (int j = 0; j < 6; j++)
            {
                if (!(this.DistrictTypeExploitationCursors[j] == null))
                {
                    bool isNeighbourShown = false;
                    bool isNeighbourExploitable = false;
                    bool isNeighbourExplored = false;
                    WorldPosition neighbourTile = this.WorldPositionningService.GetNeighbourTile(e.WorldPosition, (WorldOrientation)j, 1);
                    if (neighbourTile.IsValid)
                    {
                        // A neighbour preview shows only if the neighbour is in the centre's
                        // region, explored, and exploitable, and the centre is constructible. For
                        // example, an explored, exploitable neighbour next to a non-constructible
                        // centre stays hidden.
                        isNeighbourShown = this.AcceptDistrictTypeExploitation(neighbourTile, e.WorldPosition, out isNeighbourExploitable, out isNeighbourExplored);
                        isNeighbourShown &= isNeighbourExplored;
                        isNeighbourShown &= isNeighbourExploitable;
                        isNeighbourShown &= isCenterConstructible;
                    }
                    // An invalid neighbour still reaches this point; it is placed only if it has a
                    // world patch, and then stays hidden since isNeighbourShown is false.
                    WorldPatch neighbourWorldPatch = this.GlobalPositionningService.GetWorldPatch(neighbourTile);
                    if (neighbourWorldPatch != null)
                    {
                        // Position and tint are applied even when the preview is hidden. The tint
                        // follows exploitability alone: _TintColor0 when the neighbour is
                        // exploitable, _TintColor1 otherwise.
                        this.DistrictTypeExploitationCursors[j].SetActive(isNeighbourShown);
                        this.DistrictTypeExploitationCursors[j].transform.parent = neighbourWorldPatch.RootedTransform;
                        this.DistrictTypeExploitationCursors[j].transform.position = this.GlobalPositionningService.Get3DPosition(neighbourTile);
                        Renderer[] exploitationCursorRenderers = this.DistrictTypeExploitationCursors[j].GetComponentsInChildren<Renderer>();
                        for (int k = 0; k < exploitationCursorRenderers.Length; k++)
                        {
                            if (isNeighbourExploitable)
                            {
                                if (exploitationCursorRenderers[k].material.HasProperty("_TintColor0"))
                                {
                                    Color exploitableTint = exploitationCursorRenderers[k].material.GetColor("_TintColor0");
                                    exploitationCursorRenderers[k].material.SetColor("_TintColor", exploitableTint);
                                }
                            }
                            else if (exploitationCursorRenderers[k].material.HasProperty("_TintColor1"))
                            {
                                Color unexploitableTint = exploitationCursorRenderers[k].material.GetColor("_TintColor1");
                                exploitationCursorRenderers[k].material.SetColor("_TintColor", unexploitableTint);
                            }
                        }
                    }
                }
            }
        }
        // The area starts as the centre tile and is grown once using the world parameters. Only
        // tiles that pass Accept are added to the resource display.
        this.worldArea = new WorldArea(new WorldPosition[]
        {
            e.WorldPosition
        });
        this.worldArea = this.worldArea.Grow(this.WorldPositionningService.World.WorldParameters);
        this.ResourceRendererService.Add(from iterator in this.worldArea
                                         where this.Accept(iterator)
                                         select iterator);
        // Reached only after every check has passed, so the key marks a placeable tile.
        base.AddMouseCursorKey(ArmyActionColonizationWorldPlacementCursor.ValidPlacementMouseCursorKey);
    }

    /// <summary>
    /// Returns false only when the tile does not map to a valid constrained position; otherwise it
    /// returns true. The out values report whether the empire has explored the tile and whether a
    /// city centre could be built there. Without a positionning service, the tile counts as
    /// unexplored but constructible. Callers combine the result with the explored flag themselves.
    /// </summary>
    protected bool AcceptDistrictTypeCenter(WorldPosition districtTypeCenterPosition, out bool districtTypeCenterPositionIsConstructible, out bool districtTypeCenterPositionHasBeenExplored)
    {
        districtTypeCenterPositionIsConstructible = false;
        districtTypeCenterPositionHasBeenExplored = false;
        // The position is converted to its constrained form before any lookup, and an invalid
        // result rejects the tile.
        districtTypeCenterPosition = this.GlobalPositionningService.FromRelativeToConstrainedWorldPosition(districtTypeCenterPosition);
        if (!districtTypeCenterPosition.IsValid)
        {
            return false;
        }
        if (this.WorldPositionningService != null)
        {
            int explorationBits = this.WorldPositionningService.GetExplorationBits(districtTypeCenterPosition);
            // A non-zero overlap between the tile's exploration bits and the empire's bits counts
            // as explored.
            if ((explorationBits & this.Army.Empire.Bits) != 0)
            {
                districtTypeCenterPositionHasBeenExplored = true;
            }
        }
        districtTypeCenterPositionIsConstructible = true;
        if (this.WorldPositionningService != null)
        {
            districtTypeCenterPositionIsConstructible = this.WorldPositionningService.IsConstructible(districtTypeCenterPosition, WorldPositionning.PreventsDistrictTypeCenterConstruction, 0);
        }
        return true;
    }

    /// <summary>
    /// While the centre preview is visible, the district cursor tooltip replaces the base tooltip
    /// for the tile.
    /// </summary>
    protected override void ShowTooltip(WorldPosition worldPosition)
    {
        if (this.DistrictTypeCityCenterCursor != null && this.DistrictTypeCityCenterCursor.activeSelf)
        {
            this.guiTooltipService.ShowTooltip("DistrictImprovementCursor", string.Empty, worldPosition, 0f, false);
            return;
        }
        base.ShowTooltip(worldPosition);
    }

    /// <summary>
    /// Re-checks the highlighted tile at click time: it must be accepted, explored, and in a region
    /// this action can colonise. With a preview path of more than one entry, it posts a
    /// go-to-and-colonise order carrying that path; otherwise it posts a colonise order where the
    /// army stands. Nothing is posted if the checks fail, but the preview path is still unrendered.
    /// </summary>
    protected virtual void ValidatePath()
    {
        IAudioEventService service = Cyrotor.Unity.Framework.Services.GetService<IAudioEventService>();
        Diagnostics.Assert(service != null);
        bool canColonize = false;
        bool isConstructible = false;
        bool isExplored = false;
        canColonize = this.AcceptDistrictTypeCenter(WorldCursor.HighlightedWorldPosition, out isConstructible, out isExplored);
        canColonize &= isExplored;
        // Relies on departmentOfTheInterior having been set by OnCursorActivate.
        canColonize &= this.departmentOfTheInterior.CanColonizeRegion(WorldCursor.HighlightedWorldPosition, this.ArmyAction, true);
        if (this.TemporaryWorldPath != null)
        {
            if (this.TemporaryWorldPath.Length > 1 && canColonize)
            {
                OrderGoToAndColonize order = new OrderGoToAndColonize(this.Army.Empire.Index, this.Army.GUID, this.ArmyAction.Name, this.TemporaryWorldPath);
                this.PlayerControllerRepositoryService.ActivePlayerController.PostOrder(order);
                service.Play2DEvent("Gui/Interface/InGame/OrderColonize");
            }
            else if (canColonize)
            {
                OrderColonize order = new OrderColonize(this.Army.Empire.Index, this.Army.GUID, this.ArmyAction.Name);
                this.PlayerControllerRepositoryService.ActivePlayerController.PostOrder(order);
                service.Play2DEvent("Gui/Interface/InGame/OrderColonize");
            }
            this.PathRendererService.RemovePath(this.TemporaryWorldPath);
            this.LastHighlightedWorldPosition = WorldPosition.Invalid;
        }
        else if (canColonize)
        {
            OrderColonize order = new OrderColonize(this.Army.Empire.Index, this.Army.GUID, this.ArmyAction.Name);
            this.PlayerControllerRepositoryService.ActivePlayerController.PostOrder(order);
            service.Play2DEvent("Gui/Interface/InGame/OrderColonize");
        }
    }

    /// <summary>
    /// Filter for the grown area. It keeps tiles that map to a valid position, lie in the
    /// highlighted tile's region, are explored by the empire, and are exploitable.
    /// </summary>
    private bool Accept(WorldPosition worldPosition)
    {
        worldPosition = this.GlobalPositionningService.FromRelativeToConstrainedWorldPosition(worldPosition);
        if (!worldPosition.IsValid)
        {
            return false;
        }
        if (this.WorldPositionningService != null)
        {
            int regionIndex = this.WorldPositionningService.GetRegionIndex(worldPosition);
            int highlightedRegionIndex = this.WorldPositionningService.GetRegionIndex(WorldCursor.HighlightedWorldPosition);
            if (regionIndex != highlightedRegionIndex)
            {
                return false;
            }
            int explorationBits = this.WorldPositionningService.GetExplorationBits(worldPosition);
            if ((explorationBits & this.Army.Empire.Bits) == 0)
            {
                return false;
            }
        }
        bool flag = false;
        bool isExploitable = this.WorldPositionningService.IsExploitable(worldPosition, 0);
        return (flag || isExploitable) && true;
    }

    /// <summary>
    /// Returns false when either position does not map to a valid constrained position, or when the
    /// two lie in different regions; otherwise it returns true. On success it sets the explored
    /// flag from the empire's exploration bits and the exploitable flag from the positionning
    /// service. For example, a neighbour across a region border returns false with both flags
    /// false, so its preview stays hidden.
    /// </summary>
    private bool AcceptDistrictTypeExploitation(WorldPosition districtTypeExploitationPosition, WorldPosition districtTypeCenterPosition, out bool districtTypeExploitationPositionIsExploitable, out bool districtTypeExploitationPositionHasBeenExplored)
    {
        districtTypeExploitationPositionIsExploitable = false;
        districtTypeExploitationPositionHasBeenExplored = false;
        districtTypeCenterPosition = this.GlobalPositionningService.FromRelativeToConstrainedWorldPosition(districtTypeCenterPosition);
        if (!districtTypeCenterPosition.IsValid)
        {
            return false;
        }
        districtTypeExploitationPosition = this.GlobalPositionningService.FromRelativeToConstrainedWorldPosition(districtTypeExploitationPosition);
        if (!districtTypeExploitationPosition.IsValid)
        {
            return false;
        }
        if (this.WorldPositionningService != null)
        {
            int regionIndex = this.WorldPositionningService.GetRegionIndex(districtTypeExploitationPosition);
            int centerRegionIndex = this.WorldPositionningService.GetRegionIndex(districtTypeCenterPosition);
            if (regionIndex != centerRegionIndex)
            {
                return false;
            }
            int explorationBits = this.WorldPositionningService.GetExplorationBits(districtTypeExploitationPosition);
            if ((explorationBits & this.Army.Empire.Bits) != 0)
            {
                districtTypeExploitationPositionHasBeenExplored = true;
            }
        }
        districtTypeExploitationPositionIsExploitable = this.WorldPositionningService.IsExploitable(districtTypeExploitationPosition, 0);
        return true;
    }

    /// <summary>
    /// Replaces the rendered army path with the army's new one, rebuilt from the army's current
    /// position and movement ratio before it is drawn.
    /// </summary>
    private void Army_WorldPathChange(object sender, ArmyWorldPathChangeEventArgs e)
    {
        if (this.WorldPath != null)
        {
            this.PathRendererService.RemovePath(this.WorldPath);
        }
        this.WorldPath = this.Army.WorldPath;
        this.WorldPath.Rebuild(this.Army.WorldPosition, this.Army, this.Army.GetPropertyValue(SimulationProperties.MovementRatio), int.MaxValue, default(PathfindingFlags), false);
        this.PathRendererService.RenderPath(this.WorldPath, this.Army.WorldPosition);
    }

    /// <summary>
    /// While a preview path exists, any move of the army rebuilds the preview from the new start.
    /// Otherwise only the current-position marker on the army's own path is refreshed.
    /// </summary>
    private void Army_WorldPositionChange(object sender, ArmyWorldPositionChangeEventArgs e)
    {
        if (this.TemporaryWorldPath != null)
        {
            this.GeneratePath();
            return;
        }
        if (this.WorldPath != null)
        {
            this.PathRendererService.RefreshCurrentPosition(this.WorldPath, this.Army.WorldPosition);
        }
    }

    /// <summary>
    /// Builds the preview path from the army to the highlighted tile into TemporaryWorldPath and
    /// renders it. If the army already stands on that tile, the path is cleared but the previews
    /// stay visible, which is the colonise-in-place case. If pathfinding returns null, the failure
    /// is logged and the old preview path is removed and cleared.
    /// </summary>
    private void GeneratePath()
    {
        this.LastHighlightedWorldPosition = WorldCursor.HighlightedWorldPosition;
        if (this.Army.WorldPosition == this.LastHighlightedWorldPosition)
        {
            this.InvalidPath(false);
            return;
        }
        Diagnostics.Assert(this.PathfindingService != null);
        Diagnostics.Assert(this.Army != null);
        PathfindingResult pathfindingResult = this.PathfindingService.FindPath(this.Army, this.Army.WorldPosition, this.LastHighlightedWorldPosition, PathfindingManager.RequestMode.Default, null, default(PathfindingFlags), null);
        if (pathfindingResult == null)
        {
            Diagnostics.Log("Cannot find a path from ({0}) to ({1}).", new object[]
            {
                this.Army.WorldPosition,
                WorldCursor.HighlightedWorldPosition
            });
            if (this.TemporaryWorldPath != null)
            {
                this.PathRendererService.RemovePath(this.TemporaryWorldPath);
                this.TemporaryWorldPath.Clear();
            }
            return;
        }
        foreach (IGameEntityWithWorldPosition gameEntityWithWorldPosition in this.GameEntityRepositoryService.GetEntitiesAtWorldPositionAsEnumerable(this.LastHighlightedWorldPosition))
        {
            Army army = gameEntityWithWorldPosition as Army;
            if (army != null && army.Empire != this.Army.Empire)
            {
                break;
            }
        }
        // Fills the existing path object rather than replacing it, so the reference held in
        // TemporaryWorldPath stays the same.
        this.TemporaryWorldPath.Build(pathfindingResult, this.Army.GetPropertyValue(SimulationProperties.MovementRatio), int.MaxValue, false);
        this.PathRendererService.RenderPath(this.TemporaryWorldPath, this.Army.WorldPosition);
    }

    /// <summary>
    /// Removes and clears the preview path. With hideCursor true, it also hides the centre preview
    /// and all six neighbour previews. TemporaryWorldPath must be non-null when this is called.
    /// </summary>
    private void InvalidPath(bool hideCursor = true)
    {
        this.PathRendererService.RemovePath(this.TemporaryWorldPath);
        this.TemporaryWorldPath.Clear();
        if (hideCursor)
        {
            if (this.DistrictTypeCityCenterCursor != null)
            {
                this.DistrictTypeCityCenterCursor.SetActive(false);
            }
            if (this.DistrictTypeExploitationCursors != null)
            {
                for (int i = 0; i < 6; i++)
                {
                    if (this.DistrictTypeExploitationCursors[i] != null)
                    {
                        this.DistrictTypeExploitationCursors[i].SetActive(false);
                    }
                }
            }
        }
    }
}
