/*
 * Placement cursor that offers the city's exploitation districts as targets. It puts a ghost on
 * each district that has no pending construction and whose tile the positioning service reports
 * constructible under the district-extension rule. When a ghost carries a StartWithTransformation
 * component, that component is applied to the district's position. Activation first asks the
 * downloadable content service whether DownloadableContent9 or DownloadableContent13 is shared and
 * stops before any setup if neither is. A lazily built extension cursor follows the target stored
 * by OnHighlightChanged, and a left click on that target posts an OrderQueueConstruction and plays
 * a sound before Back. The extension cursor is destroyed on deactivation and rebuilt on demand.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cyrotor;
using static Cyrotor.Diagnostics;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;

public class ColossusWorldPlacementCursor : WorldPlacementCursor, IWorldPlacementCursorWithCaption
{
    public ColossusWorldPlacementCursor()
    {
        // OnCursorClick calls Back after every left click, so the inherited flag is turned off.
        IsAbleToBackOnLeftClick = false;
    }

    string IWorldPlacementCursorWithCaption.CaptionText
    {
        get
        {
            return "%ColossusCursorCaption";
        }
    }

    /// <summary>
    /// Set in OnHighlightChanged and cleared on deactivation and when the game goes away; a left
    /// click posts an order only while it is non-null.
    /// </summary>
    protected Cyrotor.Unity.View.CursorTarget HighlightedCursorTarget { get; set; }

    [AncillaryAttribute]
    private IWorldPositionningService WorldPositionningService { get; set; }

    /// <summary>
    /// Built by CreateExtensionCursor; destroyed on deactivation and when the world view technique
    /// becomes null.
    /// </summary>
    private GameObject DistrictTypeCityExtensionCursor { get; set; }

    protected override void CreateHighlights()
    {
        base.CreateHighlights();

        Diagnostics.Assert(this.City != null);
        Diagnostics.Assert(this.ConstructibleElement != null);

        // Only exploitation districts are considered, and each is skipped if a queued construction
        // sits on its tile or the tile fails the constructibility check.
        for (int index = 0; index < this.City.Districts.Count; index++)
        {
            DistrictType districtType = this.City.Districts[index].Type;
            if (districtType != DistrictType.Exploitation)
            {
                continue;
            }

            District district = this.City.Districts[index];

            if (this.ConstructionQueue != null)
            {
                ReadOnlyCollection<Construction> pendingConstruction = this.ConstructionQueue.PendingConstructions;
                bool existingConstruction = pendingConstruction.Any<Construction>((Construction construction) => construction.WorldPosition == district.WorldPosition);
                if (existingConstruction)
                {
                    continue;
                }
            }

            // While the positioning service is null, as it is after GameChange receives no game,
            // this check is skipped and every free exploitation district gets a ghost.
            if (WorldPositionningService != null && !WorldPositionningService.IsConstructible(district.WorldPosition, WorldPositionning.PreventsDistrictTypeExtensionConstruction))
            {
                continue;
            }

            // A null ghost or a tile with no world patch skips the district.
            GameObject districtTypeCityExtensionGhostPlacementCursor = this.WorldEntityMappingService.Instantiate(district, "PlacementCursor.Ghost", this.InterpreterContext);
            if (districtTypeCityExtensionGhostPlacementCursor != null)
            {
                WorldPatch worldPatch = GlobalPositionningService.GetWorldPatch(district.WorldPosition);
                if (worldPatch != null)
                {
                    districtTypeCityExtensionGhostPlacementCursor.transform.parent = worldPatch.RootedTransform;
                    districtTypeCityExtensionGhostPlacementCursor.transform.localPosition = Vector3.zero;
                    districtTypeCityExtensionGhostPlacementCursor.transform.localRotation = Quaternion.identity;
                    Vector3 position = GlobalPositionningService.Get3DPosition(district.WorldPosition);
                    districtTypeCityExtensionGhostPlacementCursor.transform.position = position;

                    // The transformation receives the district's position only after the ghost has
                    // been placed on its tile.
                    StartWithTransformation component = districtTypeCityExtensionGhostPlacementCursor.GetComponent<StartWithTransformation>();
                    if (component != null)
                    {
                        component.ApplyTransformation(district.WorldPosition);
                    }
                    this.gameObjects.Add(districtTypeCityExtensionGhostPlacementCursor);
                }
            }
        }
    }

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
            HighlightedCursorTarget = null;
        }
    }

    protected override void InitializeInterpreterContext()
    {
        base.InitializeInterpreterContext();

        // For a unit design, its body definition reference is registered as UnitBodyDefinition in
        // the interpreter context that the mapping service calls in this class use.
        if (this.ConstructibleElement is UnitDesign)
        {
            this.InterpreterContext.Register("UnitBodyDefinition", (this.ConstructibleElement as UnitDesign).UnitBodyDefinitionReference);
        }
    }

    protected override void OnCursorActivate(params object[] parameters)
    {
        // With the service present and neither content shared, the method returns before
        // base.OnCursorActivate, so no extension cursor or hex grid is set up; with no service at
        // all, activation proceeds.
        IDownloadableContentService downloadableContentService = Services.GetService<IDownloadableContentService>();
        if (downloadableContentService != null)
        {
            if (!downloadableContentService.IsShared(DownloadableContent9.ReadOnlyName) && !downloadableContentService.IsShared(DownloadableContent13.ReadOnlyName))
            {
                return;
            }
        }

        base.OnCursorActivate(parameters);

        if (DistrictTypeCityExtensionCursor == null)
        {
            CreateExtensionCursor();
        }

        // The hex grid stays on while this cursor is active; OnCursorDeactivate turns it off.
        GameManager.Preferences.GameplayGraphicOptions.DisplayHexaGridForPlacementCursor = true;
    }

    protected override void OnCursorClick(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
    {
        base.OnCursorClick(mouseButton, cursorTargets);

        switch (mouseButton)
        {
            case MouseButton.Left:
                // Without a highlighted target a left click only leaves the cursor; other buttons
                // get nothing beyond the base handling.
                if (HighlightedCursorTarget != null)
                {
                    IGameService gameService = Services.GetService<IGameService>();
                    Diagnostics.Assert(gameService != null);

                    IPlayerControllerRepositoryService playerControllerRepository = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
                    if (playerControllerRepository != null)
                    {
                        // The order position comes from the highlighted target's transform, not
                        // from the mouse.
                        WorldPosition worldPosition = GlobalPositionningService.GetWorldPosition(HighlightedCursorTarget.transform.position);
                        OrderQueueConstruction orderQueueConstruction = new OrderQueueConstruction(this.City.Empire.Index, this.City.GUID, this.ConstructibleElement, worldPosition);
                        playerControllerRepository.ActivePlayerController.PostOrder(orderQueueConstruction);
                        IAudioEventService audioEventService = Services.GetService<IAudioEventService>();
                        Diagnostics.Assert(audioEventService != null);
                        audioEventService.Play2DEvent("Gui/Interface/InGame/DistrictImprovementConstruction");
                    }

                    // Back runs whether or not an order was posted.
                    Back();
                }
                else
                {
                    Back();
                }
                break;
        }
    }

    protected override void OnCursorDeactivate()
    {
        base.OnCursorDeactivate();
        
        GameManager.Preferences.GameplayGraphicOptions.DisplayHexaGridForPlacementCursor = false;
        this.HighlightedCursorTarget = null;

        // Deactivation destroys the extension cursor and clears the field, leaving the rebuild to
        // the next activation or highlight change.
        if (this.DistrictTypeCityExtensionCursor != null)
        {
            this.DistrictTypeCityExtensionCursor.transform.parent = null;
            this.DistrictTypeCityExtensionCursor.SetActive(false);
            GameObject.Destroy(this.DistrictTypeCityExtensionCursor);
            this.DistrictTypeCityExtensionCursor = null;
        }
    }

    protected override void OnHighlightChanged(Cyrotor.Unity.View.CursorTarget[] cursorTargets, List<Cyrotor.Unity.View.CursorTarget> highlightedCursorTarget)
    {
        base.OnHighlightChanged(cursorTargets, highlightedCursorTarget);

        // Because deactivation leaves the field null, highlighting rebuilds the cursor on demand
        // instead of relying on activation.
        if (this.DistrictTypeCityExtensionCursor == null)
        {
            CreateExtensionCursor();
        }

        // Detaching and hiding first keeps the cursor hidden when no target is highlighted.
        if (this.DistrictTypeCityExtensionCursor != null)
        {
            this.DistrictTypeCityExtensionCursor.transform.parent = null;
            this.DistrictTypeCityExtensionCursor.SetActive(false);
        }

        this.HighlightedCursorTarget = null;

        // The first highlighted target wins; the cursor is attached at its origin and the loop
        // stops.
        for (int index = 0; index < cursorTargets.Length; index++)
        {
            if (cursorTargets[index].Highlighted)
            {
                if (this.DistrictTypeCityExtensionCursor != null)
                {
                    this.DistrictTypeCityExtensionCursor.SetActive(true);
                    this.DistrictTypeCityExtensionCursor.transform.parent = cursorTargets[index].transform;
                    this.DistrictTypeCityExtensionCursor.transform.localPosition = Vector3.zero;
                }
                this.HighlightedCursorTarget = cursorTargets[index];
                break;
            }
        }
        // The mouse cursor key is valid exactly when a highlighted target was found.
        this.SetValidForMouseCursorKey(this.HighlightedCursorTarget != null);
    }

    protected override void WorldViewTechniqueChange(WorldViewTechnique technique)
    {
        base.WorldViewTechniqueChange(technique);

        // A non-null technique needs no work; a null one destroys the extension cursor at once and
        // clears the field.
        if (technique != null)
        {
        }
        else if (this.DistrictTypeCityExtensionCursor != null)
        {
            GameObject.DestroyImmediate(this.DistrictTypeCityExtensionCursor);
            this.DistrictTypeCityExtensionCursor = null;
        }
    }

    /// <summary>
    /// Clones the object returned by the mapping service, keeps the clone hidden and destroys the
    /// returned instance; a null result leaves the field null.
    /// </summary>
    private void CreateExtensionCursor()
    {
        GameObject districtTypeCityExtensionCursor = this.WorldEntityMappingService.Instantiate(null, "PlacementCursor", this.InterpreterContext);
        if (districtTypeCityExtensionCursor != null)
        {
            this.DistrictTypeCityExtensionCursor = GameObject.Instantiate<GameObject>(districtTypeCityExtensionCursor);
            if (this.DistrictTypeCityExtensionCursor != null)
            {
                this.DistrictTypeCityExtensionCursor.SetActive(false);
            }
            GameObject.Destroy(districtTypeCityExtensionCursor);
        }
    }
}

public class ColossusWorldPlacementCursorAttribute : WorldPlacementCursorAttribute
{
    public ColossusWorldPlacementCursorAttribute()
    {
    }

    public override System.Type Type
    {
        get
        {
            return typeof(ColossusWorldPlacementCursor);
        }
    }
}
