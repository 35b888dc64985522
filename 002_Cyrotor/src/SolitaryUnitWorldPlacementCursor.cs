/*
 * Runs a placement cursor whose targets are the current city's exploitation districts. Activation
 * stops early when the downloadable-content service exists but reports neither
 * DownloadableContent9 nor DownloadableContent13 as shared. Otherwise it runs the base activation,
 * makes a hidden extension cursor object and turns on the hex grid preference, which deactivation
 * turns off again. Highlighting puts a ghost on each exploitation district that has no pending
 * construction and passes the constructibility check. Hovering moves the extension cursor onto the
 * first highlighted target, and a left click queues an OrderQueueConstruction there and calls
 * Back.
 */
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

public class SolitaryUnitWorldPlacementCursor : WorldPlacementCursor, IWorldPlacementCursorWithCaption
{
    string IWorldPlacementCursorWithCaption.CaptionText
    {
        get
        {
            return "%SolitaryUnitCursorCaption";
        }
    }

    /// <summary>
    /// Set from the game in GameChange. While it is null the constructibility filter in
    /// CreateHighlights is skipped and districts are offered anyway.
    /// </summary>
    [Cyrotor.Unity.Framework.Ancillary]
    private IWorldPositionningService WorldPositionningService
    {
        get;
        set;
    }

    /// <summary>
    /// The first highlighted target. It is cleared on game loss, on deactivation and at the start
    /// of every highlight change.
    /// </summary>
    protected Cyrotor.Unity.View.CursorTarget HighlightedCursorTarget
    {
        get;
        set;
    }

    /// <summary>
    /// Created lazily by CreateExtensionCursor, and destroyed on deactivation or when the
    /// world-view technique goes away.
    /// </summary>
    private GameObject DistrictTypeCityExtensionCursor
    {
        get;
        set;
    }

    public SolitaryUnitWorldPlacementCursor()
    {
        // Left clicks are handled entirely in OnCursorClick, which calls Back itself.
        IsAbleToBackOnLeftClick = false;
    }

    protected override void CreateHighlights()
    {
        base.CreateHighlights();

        Cyrotor.Diagnostics.Assert(this.City != null);
        Cyrotor.Diagnostics.Assert(this.ConstructibleElement != null);

        // Only the Exploitation case does anything; districts of other types fall through the
        // switch without a ghost.
        for (int i = 0; i < this.City.Districts.Count; i++)
        {
            switch (this.City.Districts[i].Type)
            {
                case DistrictType.Exploitation:
                {
                    District district = this.City.Districts[i];

                    if (this.ConstructionQueue != null)
                    {
                        ReadOnlyCollection<Construction> pendingConstructions = this.ConstructionQueue.PendingConstructions;
                        // A district with a queued construction at its position is skipped. The
                        // continue applies to the for loop, not the switch.
                        bool alreadyPending = pendingConstructions.Any((Construction construction) => construction.WorldPosition == district.WorldPosition);
                        if (alreadyPending)
                        {
                            continue;
                        }
                    }

                    // A district whose position fails IsConstructible for
                    // PreventsDistrictTypeExtensionConstruction gets no ghost.
                    if (WorldPositionningService != null
                        && !WorldPositionningService.IsConstructible(district.WorldPosition, WorldPositionning.PreventsDistrictTypeExtensionConstruction, 0))
                    {
                        continue;
                    }

                    // The district itself is handed to the mapping service, so the ghost can be
                    // chosen per entity.
                    GameObject gameObject = WorldEntityMappingService.Instantiate(district, "PlacementCursor.Ghost", InterpreterContext);
                    if (gameObject != null)
                    {
                        WorldPatch worldPatch = GlobalPositionningService.GetWorldPatch(district.WorldPosition);
                        // The ghost is placed and tracked only when the district's patch is found.
                        if (worldPatch != null)
                        {
                            gameObject.transform.parent = worldPatch.RootedTransform;
                            gameObject.transform.localPosition = Vector3.zero;
                            gameObject.transform.localRotation = Quaternion.identity;

                            Vector3 position = GlobalPositionningService.Get3DPosition(district.WorldPosition);
                            gameObject.transform.position = position;

                            // The StartWithTransformation component is optional; when present it
                            // adjusts the ghost for the district position.
                            StartWithTransformation startWithTransformation = gameObject.GetComponent<StartWithTransformation>();
                            if (startWithTransformation != null)
                            {
                                startWithTransformation.ApplyTransformation(district.WorldPosition);
                            }

                            gameObjects.Add(gameObject);
                        }
                    }
                    break;
                }
            }
        }
    }

    protected override void GameChange(IGame game)
    {
        base.GameChange(game);
        
        // Losing the game also drops the highlighted target, because it belongs to that game's
        // world.
        if (game == null)
        {
            this.WorldPositionningService = null;
            this.HighlightedCursorTarget = null;
        }
        else
        {
            this.WorldPositionningService = game.Services.GetService<IWorldPositionningService>();
        }
    }

    protected override void InitializeInterpreterContext()
    {
        base.InitializeInterpreterContext();

        // Only a UnitDesign element adds its body definition reference to the context.
        if (this.ConstructibleElement is UnitDesign)
        {
            this.InterpreterContext.Register("UnitBodyDefinition", (this.ConstructibleElement as UnitDesign).UnitBodyDefinitionReference);
        }
    }

    protected override void OnCursorActivate(params object[] parameters)
    {
        IDownloadableContentService service = Cyrotor.Unity.Framework.Services.GetService<IDownloadableContentService>();
        if (service != null)
        {
            // When the service is missing the gate is skipped. When it exists and neither content
            // is shared, nothing is activated, not even the base.
            if (!service.IsShared(DownloadableContent9.ReadOnlyName) && !service.IsShared(DownloadableContent13.ReadOnlyName))
            {
                return;
            }
        }

        base.OnCursorActivate(parameters);

        // The extension cursor may survive from an earlier activation, so it is created only if
        // missing.
        if (this.DistrictTypeCityExtensionCursor == null)
        {
            this.CreateExtensionCursor();
        }

        // Turned on here and turned off in OnCursorDeactivate.
        GameManager.Preferences.GameplayGraphicOptions.DisplayHexaGridForPlacementCursor = true;
    }

    protected override void OnCursorClick(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
    {
        base.OnCursorClick(mouseButton, cursorTargets);
        switch (mouseButton)
        {
            case MouseButton.Left:
                {
                    if (this.HighlightedCursorTarget != null)
                    {
                        // The repository service is fetched from the current game at click time.
                        var gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
                        Cyrotor.Diagnostics.Assert(gameService != null);
                        var playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
                        if (playerControllerRepositoryService != null)
                        {
                            // The build position comes from the highlighted target's transform,
                            // converted back to a world position. Unlike the point-of-interest
                            // cursor, there is no exploration check.
                            WorldPosition worldPosition = this.GlobalPositionningService.GetWorldPosition(this.HighlightedCursorTarget.transform.position);
                            OrderQueueConstruction order = new OrderQueueConstruction(this.City.Empire.Index, this.City.GUID, this.ConstructibleElement, worldPosition, string.Empty);
                            playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
                            IAudioEventService service = Cyrotor.Unity.Framework.Services.GetService<IAudioEventService>();
                            Cyrotor.Diagnostics.Assert(service != null);
                            service.Play2DEvent("Gui/Interface/InGame/DistrictImprovementConstruction");
                        }
                        // Back also runs when no repository service was found, in which case no
                        // order is posted.
                        this.Back();
                    }
                    else
                    {
                        this.Back();
                    }
                    break;
                }
            // Buttons other than left are ignored here.
            default:
                {
                    return;
                }
        }
    }

    protected override void OnCursorDeactivate()
    {
        base.OnCursorDeactivate();

        // Undoes the grid preference set on activation.
        GameManager.Preferences.GameplayGraphicOptions.DisplayHexaGridForPlacementCursor = false;

        HighlightedCursorTarget = null;

        if (this.DistrictTypeCityExtensionCursor != null)
        {
            this.DistrictTypeCityExtensionCursor.transform.parent = null;
            this.DistrictTypeCityExtensionCursor.SetActive(false);
            // The extension cursor is detached, hidden and destroyed, so the next activation
            // creates a new one.
            UnityEngine.Object.Destroy(DistrictTypeCityExtensionCursor);
            this.DistrictTypeCityExtensionCursor = null;
        }
    }

    protected override void OnHighlightChanged(Cyrotor.Unity.View.CursorTarget[] cursorTargets, List<Cyrotor.Unity.View.CursorTarget> highlightedCursorTarget)
    {
        base.OnHighlightChanged(cursorTargets, highlightedCursorTarget);

        // Recreated here if a technique change or deactivation destroyed it.
        if (this.DistrictTypeCityExtensionCursor == null)
        {
            this.CreateExtensionCursor();
        }

        if (this.DistrictTypeCityExtensionCursor != null)
        {
            this.DistrictTypeCityExtensionCursor.transform.parent = null;
            this.DistrictTypeCityExtensionCursor.SetActive(false);
        }

        HighlightedCursorTarget = null;
        // The first highlighted target wins, and later highlighted targets are ignored.
        for (int i = 0; i < cursorTargets.Length; ++i)
        {
            Cyrotor.Unity.View.CursorTarget cursorTarget = cursorTargets[i];
            if (cursorTarget.Highlighted)
            {
                if (this.DistrictTypeCityExtensionCursor != null)
                {
                    this.DistrictTypeCityExtensionCursor.SetActive(true);
                    this.DistrictTypeCityExtensionCursor.transform.parent = cursorTarget.transform;
                    this.DistrictTypeCityExtensionCursor.transform.localPosition = Vector3.zero;
                }

                HighlightedCursorTarget = cursorTarget;
                break;
            }
        }
        // The placement counts as valid exactly when a highlighted target was found.
        base.SetValidForMouseCursorKey(HighlightedCursorTarget != null);
    }

    protected override void WorldViewTechniqueChange(WorldViewTechnique technique)
    {
        base.WorldViewTechniqueChange(technique);
        if (technique != null)
        {
            // Only the loss of a technique matters here. The extension cursor came from the old
            // mapping service, so it is destroyed at once.
            return;
        }
        if (this.DistrictTypeCityExtensionCursor != null)
        {
            UnityEngine.Object.DestroyImmediate(this.DistrictTypeCityExtensionCursor);
            this.DistrictTypeCityExtensionCursor = null;
        }
    }

    /// <summary>
    /// The object mapped for "PlacementCursor" is cloned, the clone is kept hidden, and the mapped
    /// original is destroyed so only the copy remains. This needs WorldEntityMappingService to be
    /// set.
    /// </summary>
    private void CreateExtensionCursor()
    {
        GameObject gameObject = this.WorldEntityMappingService.Instantiate(null, "PlacementCursor", this.InterpreterContext);
        if (gameObject != null)
        {
            this.DistrictTypeCityExtensionCursor = UnityEngine.Object.Instantiate<GameObject>(gameObject);
            if (this.DistrictTypeCityExtensionCursor != null)
            {
                this.DistrictTypeCityExtensionCursor.SetActive(false);
            }
            UnityEngine.Object.Destroy(gameObject);
        }
    }

}
