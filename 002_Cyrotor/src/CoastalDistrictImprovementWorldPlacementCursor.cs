/*
 * Placement cursor for a coastal district improvement. On activation it puts a ghost marker on
 * each of the city's exploitation districts that has no pending construction and matches the
 * improvement's placement tags. It also creates one hidden extension cursor that follows whichever
 * target is highlighted. OnHighlightChanged stores that target in HighlightedCursorTarget and
 * moves the extension cursor onto it, rotating it to the improvement's orientation when the
 * improvement has one. A left click reads the stored target's position, posts an
 * OrderQueueConstruction for the city, plays a sound and leaves the cursor through Back.
 * Deactivation only hides the extension cursor; it is destroyed when the world view technique
 * becomes null.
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

public class CoastalDistrictImprovementWorldPlacementCursor : WorldPlacementCursor, IWorldPlacementCursorWithCaption
{
    public CoastalDistrictImprovementWorldPlacementCursor()
    {
        // The inherited flag is turned off because OnCursorClick calls Back itself after every
        // left click, whether or not an order was posted.
        IsAbleToBackOnLeftClick = false;
    }

    string IWorldPlacementCursorWithCaption.CaptionText
    {
        get
        {
            return "%CoastalDistrictImprovementCursorCaption";
        }
    }

    /// <summary>
    /// A single reusable cursor, created in OnCursorActivate, kept hidden until a target is
    /// highlighted and then parented to that target.
    /// </summary>
    private GameObject DistrictTypeCityExtensionCursor { get; set; }
    /// <summary>
    /// The first target found highlighted in the last OnHighlightChanged, or null; OnCursorClick
    /// posts an order only while it is set, and it is cleared on deactivation and when the game
    /// goes away.
    /// </summary>
    private Cyrotor.Unity.View.CursorTarget HighlightedCursorTarget { get; set; }
    
    /// <summary>
    /// Refreshed in GameChange; its world parameters feed the orientation computed for orientable
    /// improvements.
    /// </summary>
    [AncillaryAttribute]
    private IWorldPositionningService WorldPositionningService { get; set; }
    
    protected override void CreateHighlights()
    {
        base.CreateHighlights();

        Diagnostics.Assert(this.City != null);
        Diagnostics.Assert(this.ConstructibleElement != null);

        // Any other kind of constructible element keeps only what the base class created, with no
        // ghosts added.
        CoastalDistrictImprovementDefinition coastalDistrictImprovement = this.ConstructibleElement as CoastalDistrictImprovementDefinition;
        if (coastalDistrictImprovement == null)
        {
            return;
        }

        // Filters run in order: district type, then pending constructions on the same tile, then
        // placement tags; a district that passes all of them gets one ghost.
        for(int index = 0; index < this.City.Districts.Count; index++)
        {
            DistrictType districtType = City.Districts[index].Type;
            if(districtType != DistrictType.Exploitation)
            {
                continue;
            }

            District districtInQuestion = this.City.Districts[index];

            if(this.ConstructionQueue != null)
            {
                ReadOnlyCollection<Construction> pendingConstruction = this.ConstructionQueue.PendingConstructions;
                // A tile that already has any queued construction is skipped, so it is not offered
                // a second time.
                bool existingConstruction = pendingConstruction.Any<Construction>((Construction construction) => construction.WorldPosition == districtInQuestion.WorldPosition);
                if (existingConstruction)
                {
                    continue;
                }
            }
            
            // With no placement tags every free exploitation district qualifies; otherwise the
            // district's simulation tags must pass the improvement's tag check.
            if(!coastalDistrictImprovement.WorldPlacementTags.IsNullOrEmpty)
            {
                if(!coastalDistrictImprovement.WorldPlacementTags.Check(districtInQuestion.SimulationObject.Tags))
                {
                    continue;
                }

                if(districtInQuestion.SimulationObject.Tags == null)
                {
                    continue;
                }
            }

            // A null ghost from the mapping service, or a tile without a world patch, simply skips
            // that district.
            GameObject districtInQuestionGhostPlacementCursor = WorldEntityMappingService.Instantiate(districtInQuestion, "PlacementCursor.Ghost", InterpreterContext);
            if (districtInQuestionGhostPlacementCursor != null)
            {
                WorldPatch worldPatch = GlobalPositionningService.GetWorldPatch(districtInQuestion.WorldPosition);
                if (worldPatch != null)
                {
                    // Parenting to the patch root and zeroing local position and rotation first,
                    // then setting the world position, leaves the ghost at the tile's 3D point
                    // with the patch's rotation.
                    districtInQuestionGhostPlacementCursor.transform.parent = worldPatch.RootedTransform;
                    districtInQuestionGhostPlacementCursor.transform.localPosition = Vector3.zero;
                    districtInQuestionGhostPlacementCursor.transform.localRotation = Quaternion.identity;

                    Vector3 position = GlobalPositionningService.Get3DPosition(districtInQuestion.WorldPosition);
                    districtInQuestionGhostPlacementCursor.transform.position = position;
                    
                    // Orientable improvements replace that rotation with the one computed from the
                    // city's region and the tile, so the ghost faces the way the improvement would
                    // be built.
                    if (coastalDistrictImprovement is IDistrictImprovementWithOrientation)
                    {
                        WorldOrientation orientation = ((IDistrictImprovementWithOrientation)coastalDistrictImprovement).GetOrientation(this.City.Region, districtInQuestion.WorldPosition, WorldPositionningService.World.WorldParameters);
                        districtInQuestionGhostPlacementCursor.transform.localRotation = orientation.ToQuaternion();
                    }

                    // Ghosts go into the inherited gameObjects list, not into a field of this
                    // class.
                    this.gameObjects.Add(districtInQuestionGhostPlacementCursor);
                }
            }
        }
    }

    protected override void GameChange(IGame game)
    {
        base.GameChange(game);

        if (game != null)
        {
            // The positioning service comes from the game's services, so it is fetched on each
            // game change and dropped, together with the highlighted target, when the game is
            // gone.
            WorldPositionningService = game.Services.GetService<IWorldPositionningService>();
        }
        else
        {
            WorldPositionningService = null;
            HighlightedCursorTarget = null;
        }
    }
    
    protected override void OnCursorActivate(params object[] parameters)
    {
        base.OnCursorActivate(parameters);
        
        // The extension cursor survives deactivation, so it is built only on first activation or
        // after WorldViewTechniqueChange destroyed it.
        if(DistrictTypeCityExtensionCursor == null)
        {
            // The object returned by the mapping service is cloned, the clone is kept hidden and
            // the returned object is destroyed; a null result leaves highlighting to run without
            // an extension cursor.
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

        // The hex grid stays on while this cursor is active; OnCursorDeactivate turns it off.
        GameManager.Preferences.GameplayGraphicOptions.DisplayHexaGridForPlacementCursor = true;
    }
    
    protected override void OnCursorClick(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
    {
        base.OnCursorClick(mouseButton, cursorTargets);
        
        switch (mouseButton)
        {
            case MouseButton.Left:
                // A left click with no highlighted target only leaves the cursor; other buttons
                // get nothing beyond the base handling.
                if(HighlightedCursorTarget != null)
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
                    // Back runs even when the repository service is missing and no order or sound
                    // was produced.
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

        // The extension cursor is detached and hidden but kept for the next activation.
        if (this.DistrictTypeCityExtensionCursor != null)
        {
            this.DistrictTypeCityExtensionCursor.transform.parent = null;
            this.DistrictTypeCityExtensionCursor.SetActive(false);
        }
    }

    protected override void OnHighlightChanged(Cyrotor.Unity.View.CursorTarget[] cursorTargets, List<Cyrotor.Unity.View.CursorTarget> highlightedCursorTarget)
    {
        base.OnHighlightChanged(cursorTargets, highlightedCursorTarget);
        
        // Detaching and hiding first means the cursor shows nowhere when no target turns out to be
        // highlighted.
        if (this.DistrictTypeCityExtensionCursor != null)
        {
            this.DistrictTypeCityExtensionCursor.transform.parent = null;
            this.DistrictTypeCityExtensionCursor.SetActive(false);
        }
        this.HighlightedCursorTarget = null;
        // Only the first highlighted target is used; the loop breaks after it.
        for (int index = 0; index < cursorTargets.Length; index++)
        {
            if (cursorTargets[index].Highlighted)
            {
                if (this.DistrictTypeCityExtensionCursor != null)
                {
                    this.DistrictTypeCityExtensionCursor.SetActive(true);

                    if (this.ConstructibleElement is IDistrictImprovementWithOrientation)
                    {
                        // With no parent, localRotation is a world rotation; assigning a parent
                        // below keeps world rotation, so the computed orientation survives
                        // reparenting.
                        this.DistrictTypeCityExtensionCursor.transform.parent = null;
                        WorldPosition rotationalWorldPosition = GlobalPositionningService.GetWorldPosition(cursorTargets[index].transform.position);
                        WorldOrientation orientation = (this.ConstructibleElement as IDistrictImprovementWithOrientation).GetOrientation(this.City.Region, rotationalWorldPosition, WorldPositionningService.World.WorldParameters);
                        this.DistrictTypeCityExtensionCursor.transform.localRotation = orientation.ToQuaternion();
                    }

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

        // A non-null technique needs no work here; a null one destroys the extension cursor at
        // once and clears the field, so the next activation builds a new one.
        if(technique != null)
        {
        }
        else if(this.DistrictTypeCityExtensionCursor != null)
        {
            GameObject.DestroyImmediate(this.DistrictTypeCityExtensionCursor);
            this.DistrictTypeCityExtensionCursor = null;
        }
    }
}

/// <summary>
/// Attribute whose Type reports CoastalDistrictImprovementWorldPlacementCursor.
/// </summary>
public class CoastalDistrictImprovementWorldPlacementCursorAttribute : WorldPlacementCursorAttribute
{
    public CoastalDistrictImprovementWorldPlacementCursorAttribute()
    {
    }

    public override System.Type Type
    {
        get
        {
            return typeof(CoastalDistrictImprovementWorldPlacementCursor);
        }
    }
}
