/*
 * Placement cursor that lets the player pick a tile of the city's region for a new district,
 * driven by the world cursor's HighlightedWorldPositionChange event instead of precomputed
 * targets. On each highlight change it moves one district cursor onto the tile and tints it by
 * CheckDistrictConstructionPosition. It also shows up to six exploitation cursors on the
 * neighbouring tiles that pass CheckExploitationPosition and are explored. The tile is kept in
 * validatedTargetPosition only when it passes the check and is explored; OnCursorClick posts an
 * OrderQueueConstruction for that stored tile, and ShowTooltip switches tooltip on it. Activation
 * fills the resource renderer, creates the cursors and subscribes to the event, while deactivation
 * undoes each of these steps and destroys the cursors.
 */
using Cyrotor;
using static Cyrotor.Diagnostics;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.View;
using System.Linq;
using UnityEngine;

public class ConstructibleDistrictWorldPlacementCursor : WorldPlacementCursor, IWorldPlacementCursorWithCaption
{
    public ConstructibleDistrictWorldPlacementCursor() : base()
    {
    }

    string IWorldPlacementCursorWithCaption.CaptionText
    {
        get
        {
            return "%ConstructibleDistrictCursorCaption";
        }
    }

    /// <summary>
    /// Taken from the world view technique's services in WorldViewTechniqueChange; activation and
    /// deactivation use it only when non-null.
    /// </summary>
    [Cyrotor.Unity.Framework.AncillaryAttribute]
    protected IResourceRendererService ResourceRendererService { get; private set; }

    private GameObject ConstructibleDistrictCursor { get; set; }
    /// <summary>
    /// Six cursors, where index i is the neighbour in direction i, filled by
    /// CreateExploitationCursors.
    /// </summary>
    private GameObject[] ExploitationCursors { get; set; }

    [Cyrotor.Unity.Framework.AncillaryAttribute]
    private IWorldPositionningService WorldPositionningService { get; set; }

    /// <summary>
    /// The tile the last highlight change accepted for construction, or WorldPosition.Invalid; only
    /// a valid value lets a left click post an order.
    /// </summary>
    private WorldPosition validatedTargetPosition = WorldPosition.Invalid;

    protected override void GameChange(IGame game)
    {
        base.GameChange(game);

        if (game != null)
        {
            WorldPositionningService = game.Services.GetService<IWorldPositionningService>();
        }
        else
        {
            WorldPositionningService = null;
        }
    }

    protected override void OnCursorActivate(params object[] parameters)
    {
        base.OnCursorActivate(parameters);

        // The renderer is cleared, told to highlight the city's region index and given every world
        // position of that region.
        if (ResourceRendererService != null)
        {
            this.ResourceRendererService.Clear();
            this.ResourceRendererService.SetHighlightRegion(City.Region.Index);
            this.ResourceRendererService.Add(City.Region.WorldPositions);
        }

        // Both kinds of cursor are created only when missing; deactivation destroys them, so each
        // activation normally rebuilds them.
        if (ConstructibleDistrictCursor == null)
        {
            CreateConstructibleDistrictCursor();
        }

        if (ExploitationCursors == null)
        {
            CreateExploitationCursors();
        }

        GameManager.Preferences.GameplayGraphicOptions.DisplayHexaGridForPlacementCursor = true;

        // Subscribed here and removed in OnCursorDeactivate; the handler drives all cursor
        // movement and validation.
        WorldCursor.HighlightedWorldPositionChange += WorldCursor_HighlightedWorldPositionChange;
    }

    protected override void OnCursorClick(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
    {
        // The order is posted before the base click handling, and the stored tile is reset to
        // Invalid right after, so a second click posts nothing until a new highlight change
        // validates a tile.
        if (mouseButton == MouseButton.Left && validatedTargetPosition.IsValid)
        {
            IGameService gameService = Services.GetService<IGameService>();
            IPlayerControllerRepositoryService playerControllerRepository = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
            PlayerController playerController = playerControllerRepository.ActivePlayerController;
            OrderQueueConstruction orderQueueConstruction = new OrderQueueConstruction(City.Empire.Index, City.GUID, this.ConstructibleElement, validatedTargetPosition);
            playerController.PostOrder(orderQueueConstruction);
            validatedTargetPosition = WorldPosition.Invalid;
            IAudioEventService audioEventService = Services.GetService<IAudioEventService>();
            Diagnostics.Assert(audioEventService != null);
            audioEventService.Play2DEvent("Gui/Interface/InGame/DistrictImprovementConstruction");
        }

        base.OnCursorClick(mouseButton, cursorTargets);
    }

    protected override void OnCursorDeactivate()
    {
        if (ResourceRendererService != null)
        {
            this.ResourceRendererService.Clear();
            // SetHighlightRegion receives -1 here in place of the region index given on
            // activation.
            this.ResourceRendererService.SetHighlightRegion(-1);
        }

        WorldCursor.HighlightedWorldPositionChange -= WorldCursor_HighlightedWorldPositionChange;

        GameManager.Preferences.GameplayGraphicOptions.DisplayHexaGridForPlacementCursor = false;
        // Deferred destruction; the immediate form is used only when the world view technique goes
        // away.
        DestroyCursors(false);
        validatedTargetPosition = WorldPosition.Invalid;

        // Base deactivation runs last, after this class has cleaned up.
        base.OnCursorDeactivate();
    }

    protected override void ShowTooltip(WorldPosition worldPosition)
    {
        // While the highlighted tile is validated, the DistrictImprovementCursor tooltip is shown
        // at the given position; otherwise the base tooltip.
        if (validatedTargetPosition.IsValid)
        {
            this.guiTooltipService.ShowTooltip("DistrictImprovementCursor", string.Empty, worldPosition);
        }
        else
        {
            base.ShowTooltip(worldPosition);
        }
    }

    protected void WorldCursor_HighlightedWorldPositionChange(object sender, HighlightedWorldPositionChangeEventArgs e)
    {
        // Invalid positions are ignored, leaving the cursors and validatedTargetPosition
        // unchanged.
        if (!e.WorldPosition.IsValid)
        {
            return;
        }

        // Without the district cursor nothing is updated, so validatedTargetPosition keeps its
        // last value.
        if (ConstructibleDistrictCursor == null)
        {
            return;
        }

        UpdateConstructibleCursorPosition(e.WorldPosition);
        UpdateExploitationCursorsPositions(e.WorldPosition);
    }

    protected override void WorldViewTechniqueChange(WorldViewTechnique technique)
    {
        base.WorldViewTechniqueChange(technique);

        if (technique != null)
        {
            this.ResourceRendererService = technique.Services.GetService<IResourceRendererService>();
        }
        else
        {
            this.ResourceRendererService = null;
            // When the technique goes null, the cursors are destroyed with DestroyImmediate.
            DestroyCursors(true);
        }
    }

    /// <summary>
    /// Copies one of two material colours into _TintColor on every material of every renderer under
    /// the cursor: _TintColor0 when accepted, _TintColor1 when not; materials lacking the source
    /// property keep their tint.
    /// </summary>
    private void SwitchCursorColor(GameObject cursor, bool cursorAccepted)
    {
        Renderer[] renderers = cursor.GetComponentsInChildren<Renderer>();

        for (int r = 0; r < renderers.Length; r++)
        {
            string paramIn = string.Empty;
            string paramOut = "_TintColor";

            if (cursorAccepted)
            {
                paramIn = "_TintColor0";
            }
            else
            {
                paramIn = "_TintColor1";
            }

            Renderer renderer = renderers[r];

            // Reading renderer.materials gives this renderer its own material instances, so the
            // tint change does not reach shared materials.
            for (int m = 0; m < renderer.materials.Length; m++)
            {
                Material material = renderer.materials[m];
                if (material.HasProperty(paramIn))
                {
                    Color color = material.GetColor(paramIn);
                    material.SetColor(paramOut, color);
                }
            }
        }
    }

    /// <summary>
    /// Every check uses the constrained form of the position, and the first failing check returns
    /// false.
    /// </summary>
    private bool CheckDistrictConstructionPosition(WorldPosition worldPosition)
    {
        worldPosition = GlobalPositionningService.FromRelativeToConstrainedWorldPosition(worldPosition);
        if (!worldPosition.IsValid)
        {
            return false;
        }

        if (WorldPositionningService.GetRegionIndex(worldPosition) != City.Region.Index)
        {
            return false;
        }

        // A tile whose exploration bits share no bit with the empire's bits is rejected.
        if ((WorldPositionningService.GetExplorationBits(worldPosition) & City.Empire.Bits) == 0)
        {
            return false;
        }
        
        // The mask carries only this empire's bit: for empire index 3 it is 1 << 3 = 8.
        if (!WorldPositionningService.IsConstructible(worldPosition, WorldPositionning.PreventsDistrictTypeExtensionConstruction, 1 << City.Empire.Index))
        {
            return false;
        }
        if (!WorldPositionningService.IsExploitable(worldPosition))
        {
            return false;
        }
        
        // A point of interest blocks the tile unless its type is ResourceDeposit or WatchTower.
        PointOfInterest pointOfInterest = WorldPositionningService.GetPointOfInterest(worldPosition);
        if (WorldPositionningService.GetPointOfInterest(worldPosition) != null && (pointOfInterest.Type != "ResourceDeposit" && pointOfInterest.Type != "WatchTower"))
        {
            return false;
        }

        // An existing district blocks the tile unless that district is an exploitation.
        for (int i = 0; i < City.Districts.Count; i++)
        {
            if (City.Districts[i].WorldPosition == worldPosition && (City.Districts[i].Type != DistrictType.Exploitation))
            {
                return false;
            }
        }

        // A queued construction on the tile also blocks it.
        for (int i = 0; i < this.ConstructionQueue.PendingConstructions.Count; i++)
        {
            if (this.ConstructionQueue.PendingConstructions[i].WorldPosition == worldPosition)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Looser than the district check: the tile must be in the city's region and be constructible
    /// or exploitable, and any district, exploitation included, or any queued construction on it
    /// rejects it; exploration is checked by the caller.
    /// </summary>
    private bool CheckExploitationPosition(WorldPosition worldPosition)
    {
        worldPosition = GlobalPositionningService.FromRelativeToConstrainedWorldPosition(worldPosition);
        if (!worldPosition.IsValid)
        {
            return false;
        }

        if (WorldPositionningService.GetRegionIndex(worldPosition) != City.Region.Index)
        {
            return false;
        }

        if (!WorldPositionningService.IsConstructible(worldPosition) && !WorldPositionningService.IsExploitable(worldPosition))
        {
            return false;
        }

        for (int i = 0; i < City.Districts.Count; i++)
        {
            if (City.Districts[i].WorldPosition == worldPosition)
            {
                return false;
            }
        }

        for (int i = 0; i < this.ConstructionQueue.PendingConstructions.Count; i++)
        {
            if (this.ConstructionQueue.PendingConstructions[i].WorldPosition == worldPosition)
            {
                return false;
            }
        }

        return true;
    }

    private void CreateConstructibleDistrictCursor()
    {
        GameObject cursorPrefab = this.WorldEntityMappingService.Instantiate(null, "PlacementCursor", this.InterpreterContext);
        if (cursorPrefab != null)
        {
            this.ConstructibleDistrictCursor = GameObject.Instantiate(cursorPrefab);
            this.ConstructibleDistrictCursor.SetActive(false);
            GameObject.Destroy(cursorPrefab);
        }
    }

    private void CreateExploitationCursors()
    {
        // PlacementCursorClass is set to the type name plus _Exploitation only while the
        // exploitation prefab is instantiated, then set to the plain type name for later
        // instantiations from this context.
        this.InterpreterContext.Register("PlacementCursorClass", this.GetType().ToString() + "_Exploitation");

        GameObject cursorPrefab = this.WorldEntityMappingService.Instantiate(null, "PlacementCursor", this.InterpreterContext);
        if (cursorPrefab != null)
        {
            // A null prefab leaves ExploitationCursors null, so the next activation tries again.
            this.ExploitationCursors = new GameObject[6];
            for (int i = 0; i < this.ExploitationCursors.Length; i++)
            {
                this.ExploitationCursors[i] = GameObject.Instantiate(cursorPrefab);
                this.ExploitationCursors[i].SetActive(false);
            }

            GameObject.Destroy(cursorPrefab);
        }

        this.InterpreterContext.Register("PlacementCursorClass", this.GetType().ToString());
    }

    /// <summary>
    /// Each cursor is detached and hidden before destruction and its reference cleared; immediate
    /// picks DestroyImmediate over the deferred Destroy.
    /// </summary>
    private void DestroyCursors(bool immediate = false)
    {
        if (this.ConstructibleDistrictCursor != null)
        {
            this.ConstructibleDistrictCursor.transform.parent = null;
            this.ConstructibleDistrictCursor.SetActive(false);
            if (immediate)
            {
                GameObject.DestroyImmediate(this.ConstructibleDistrictCursor);
            }
            else
            {
                GameObject.Destroy(this.ConstructibleDistrictCursor);
            }
            this.ConstructibleDistrictCursor = null;
        }

        if (this.ExploitationCursors != null)
        {
            for (int i = 0; i < this.ExploitationCursors.Length; i++)
            {
                if (this.ExploitationCursors[i] != null)
                {
                    this.ExploitationCursors[i].transform.parent = null;
                    this.ExploitationCursors[i].SetActive(false);
                    if (immediate)
                    {
                        GameObject.DestroyImmediate(this.ExploitationCursors[i]);
                    }
                    else
                    {
                        GameObject.Destroy(this.ExploitationCursors[i]);
                    }
                    this.ExploitationCursors[i] = null;
                }
            }
            this.ExploitationCursors = null;
        }
    }

    private void UpdateConstructibleCursorPosition(WorldPosition position)
    {
        bool canConstructDistrict = CheckDistrictConstructionPosition(position);

        // The cursor is shown only on tiles the empire has explored, but it is moved and tinted on
        // every highlight change.
        bool cursorVisible = (WorldPositionningService.GetExplorationBits(position) & City.Empire.Bits) != 0;

        WorldPatch worldPatch = GlobalPositionningService.GetWorldPatch(position);
        ConstructibleDistrictCursor.SetActive(cursorVisible);
        ConstructibleDistrictCursor.transform.parent = worldPatch.RootedTransform;
        ConstructibleDistrictCursor.transform.position = GlobalPositionningService.Get3DPosition(position);

        SwitchCursorColor(ConstructibleDistrictCursor, canConstructDistrict);

        // For example, an explored tile that fails the district check is shown in the rejected
        // tint and resets validatedTargetPosition to Invalid; the stored value is the position as
        // received, not its constrained form.
        if (canConstructDistrict && cursorVisible != false)
        {
            validatedTargetPosition = position;
        }
        else
        {
            validatedTargetPosition = WorldPosition.Invalid;
        }
    }

    private void UpdateExploitationCursorsPositions(WorldPosition constructionPosition)
    {
        // Indices 0 to 5 are cast to WorldOrientation, so cursor i always sits on the neighbour in
        // direction i at distance 1.
        for (int i = 0; i < 6; i++)
        {
            WorldPosition position = WorldPositionningService.GetNeighbourTile(constructionPosition, (WorldOrientation)i, 1);

            bool active = CheckExploitationPosition(position);
            bool visible = (WorldPositionningService.GetExplorationBits(position) & City.Empire.Bits) != 0;
            GameObject cursor = ExploitationCursors[i];

            WorldPatch worldPatch = GlobalPositionningService.GetWorldPatch(position);
            // Rejected or unexplored neighbours are still reparented and moved, only kept
            // inactive.
            cursor.SetActive(active && visible);
            cursor.transform.parent = worldPatch.RootedTransform;
            cursor.transform.position = GlobalPositionningService.Get3DPosition(position);
        }
    }
}

/// <summary>
/// Attribute whose Type reports ConstructibleDistrictWorldPlacementCursor.
/// </summary>
public class ConstructibleDistrictWorldPlacementCursorAttribute : WorldPlacementCursorAttribute
{
    public ConstructibleDistrictWorldPlacementCursorAttribute()
    {
    }

    public override System.Type Type
    {
        get
        {
            return typeof(ConstructibleDistrictWorldPlacementCursor);
        }
    }
}
