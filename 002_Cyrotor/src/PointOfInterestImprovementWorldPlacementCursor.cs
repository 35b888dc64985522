/*
 * Runs a placement cursor for point-of-interest improvements in the current city's region.
 * Activation requires the constructible element to be a PointOfInterestImprovementDefinition and
 * creates a hidden cursor object. Highlighting puts a ghost on each matching, unimproved, explored
 * point of interest that has no pending construction. The interpreter context receives the
 * template's properties and then the element's mapping properties. Hovering attaches the cursor
 * object to the first highlighted target, and a left click queues an OrderQueueConstruction at
 * that target's position and returns with Back.
 */
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.View;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

public class PointOfInterestImprovementWorldPlacementCursor : WorldPlacementCursor, IWorldPlacementCursorWithCaption
{
    /// <summary>
    /// Fetched lazily by InitializeInterpreterContext and reset to null on every game change, so
    /// the next activation fetches it again.
    /// </summary>
    private Cyrotor.Unity.Framework.IDatabase<PointOfInterestTemplate> pointOfInterestTemplateDatabase;

    string IWorldPlacementCursorWithCaption.CaptionText
    {
        get
        {
            return "%PointOfInterestImprovementCursorCaption";
        }
    }

    /// <summary>
    /// Shown under the highlighted target, and detached and hidden when no target is highlighted.
    /// </summary>
    private GameObject Cursor
    {
        get;
        set;
    }

    /// <summary>
    /// The first highlighted target from the last highlight change, or null. A left click reads its
    /// transform to find the build position.
    /// </summary>
    private Cyrotor.Unity.View.CursorTarget HighlightedCursorTarget
    {
        get;
        set;
    }

    public PointOfInterestImprovementWorldPlacementCursor()
    {
        // Left clicks are handled entirely in OnCursorClick, which calls Back itself.
        this.IsAbleToBackOnLeftClick = false;
    }

    protected override void GameChange(Cyrotor.Unity.Game.IGame game)
    {
        // The cached database is dropped before the base handles the new or missing game.
        this.pointOfInterestTemplateDatabase = null;
        base.GameChange(game);
    }

    /// <summary>
    /// Adds ghosts only after the base highlights exist, and assumes the city has a region with a
    /// points-of-interest array.
    /// </summary>
    protected override void CreateHighlights()
    {
        base.CreateHighlights();
        Cyrotor.Diagnostics.Assert(this.City.Region != null);
        Cyrotor.Diagnostics.Assert(this.City.Region.PointOfInterests != null);
        PointOfInterest[] pointOfInterests = this.City.Region.PointOfInterests;
        Game game = GameService.Game as Game;
        IVisibilityService visibilityService = game.GetService<IVisibilityService>();
        for (int i = 0; i < pointOfInterests.Length; ++i)
        {
            PointOfInterest pointOfInterest = pointOfInterests[i];
            // A point of interest qualifies only when its template name equals the template name
            // on the improvement definition.
            bool flag = pointOfInterest.PointOfInterestDefinition.PointOfInterestTemplate.Name == (this.ConstructibleElement as PointOfInterestImprovementDefinition).PointOfInterestTemplateName;
            if (flag)
            {
                // Points of interest that already have an improvement get no ghost.
                if (!(pointOfInterest.PointOfInterestImprovement != null))
                {
                    // An invalid world position skips the exploration test; a valid one must have
                    // been explored by the city's empire.
                    if (!pointOfInterest.WorldPosition.IsValid || visibilityService.IsWorldPositionExploredFor(pointOfInterest.WorldPosition, this.City.Empire))
                    {
                        if (this.ConstructionQueue != null)
                        {
                            ReadOnlyCollection<Construction> pendingConstructions = this.ConstructionQueue.PendingConstructions;
                            // No ghost is shown where a queued construction already targets the
                            // same position; continue moves on to the next point of interest.
                            flag = pendingConstructions.Any((Construction construction) => construction.WorldPosition == pointOfInterest.WorldPosition);
                            if (flag)
                            {
                                continue;
                            }
                        }
                        // The point of interest itself is handed to the mapping service, so the
                        // ghost can be chosen per entity.
                        GameObject ghost = base.WorldEntityMappingService.Instantiate(pointOfInterest, "PlacementCursor.Ghost", this.InterpreterContext);
                        if (ghost != null)
                        {
                            WorldPatch worldPatch = this.GlobalPositionningService.GetWorldPatch(pointOfInterest.WorldPosition);
                            // The ghost is parented to its patch with its local transform reset,
                            // then its world position is set from Get3DPosition.
                            ghost.transform.parent = worldPatch.RootedTransform;
                            ghost.transform.localPosition = Vector3.zero;
                            ghost.transform.localRotation = Quaternion.identity;
                            Vector3 position = this.GlobalPositionningService.Get3DPosition(pointOfInterest.WorldPosition);
                            ghost.transform.position = position;
                            // The StartWithTransformation component is optional; when present it
                            // adjusts the ghost for this position.
                            StartWithTransformation startWithTransformation = ghost.GetComponent<StartWithTransformation>();
                            if (startWithTransformation != null)
                            {
                                startWithTransformation.ApplyTransformation(pointOfInterest.WorldPosition);
                            }
                            // The ghost is tracked in the inherited gameObjects list.
                            base.gameObjects.Add(ghost);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs the base registrations first, then registers the template's properties followed by the
    /// element's own mapping properties.
    /// </summary>
    protected override void InitializeInterpreterContext()
    {
        base.InitializeInterpreterContext();
        if (this.pointOfInterestTemplateDatabase == null)
        {
            this.pointOfInterestTemplateDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<PointOfInterestTemplate>(false);
        }
        Cyrotor.Diagnostics.Assert(this.ConstructibleElement != null);
        // The cast below relies on this type; if the cast fails, reading the template name throws.
        Cyrotor.Diagnostics.Assert(this.ConstructibleElement is PointOfInterestImprovementDefinition);
        PointOfInterestTemplate pointOfInterestTemplate;
        StaticString pointOfInterestTemplateName = (this.ConstructibleElement as PointOfInterestImprovementDefinition).PointOfInterestTemplateName;
        // If the template is not in the database, no template properties are registered, and the
        // mapping properties are still added.
        if (this.pointOfInterestTemplateDatabase.TryGetValue(pointOfInterestTemplateName, out pointOfInterestTemplate))
        {
            foreach (KeyValuePair<StaticString, string> keyValuePair in pointOfInterestTemplate.Properties)
            {
                this.InterpreterContext.Register(keyValuePair.Key, keyValuePair.Value);
            }
        }
        // XmlMappingProperties may be null, and then nothing more is registered.
        if (this.ConstructibleElement.XmlMappingProperties != null)
        {
            for (int i = 0; i < this.ConstructibleElement.XmlMappingProperties.Length; i++)
            {
                this.InterpreterContext.Register(this.ConstructibleElement.XmlMappingProperties[i].Key, this.ConstructibleElement.XmlMappingProperties[i].Value);
            }
        }
    }

    protected override void OnCursorActivate(params object[] parameters)
    {
        // The base activation runs before the type check, so a wrong element type still leaves the
        // base activated but creates no cursor object.
        base.OnCursorActivate(parameters);
        Cyrotor.Diagnostics.Assert(this.City != null);
        Cyrotor.Diagnostics.Assert(this.ConstructibleElement != null);
        if (!(this.ConstructibleElement is PointOfInterestImprovementDefinition))
        {
            Cyrotor.Diagnostics.LogWarning("Constructible element is not of expected type for point of interest placement cursor.");
            return;
        }
        // Any cursor object kept from an earlier activation is destroyed before a new one is
        // mapped.
        if (this.Cursor != null)
        {
            UnityEngine.Object.Destroy(this.Cursor);
        }
        // The mapped object is used directly and starts hidden until a target is highlighted.
        GameObject cursorObject = base.WorldEntityMappingService.Instantiate(null, "PlacementCursor", this.InterpreterContext);
        if (cursorObject != null)
        {
            this.Cursor = cursorObject;
            if (this.Cursor != null)
            {
                this.Cursor.SetActive(false);
            }
        }
    }

    protected override void OnCursorClick(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
    {
        base.OnCursorClick(mouseButton, cursorTargets);
        MouseButton mouseButton2 = mouseButton;
        switch (mouseButton2)
        {
            case MouseButton.Left:
                {
                    // With no highlighted target, a left click simply calls Back.
                    if (this.HighlightedCursorTarget != null)
                    {
                        IPlayerControllerRepositoryService playerControllerRepositoryService = GameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
                        if (playerControllerRepositoryService != null)
                        {
                            // The build position comes from the highlighted target's transform,
                            // converted back to a world position.
                            WorldPosition worldPosition = this.GlobalPositionningService.GetWorldPosition(this.HighlightedCursorTarget.transform.position);
                            Game game = GameService.Game as Game;
                            IVisibilityService visibilityService = game.GetService<IVisibilityService>();
                            // A valid but unexplored position logs a warning and breaks without
                            // Back, so the cursor stays open. An invalid position skips this test.
                            if (worldPosition.IsValid && !visibilityService.IsWorldPositionExploredFor(worldPosition, this.City.Empire))
                            {
                                Cyrotor.Diagnostics.LogWarning("Invalid world position: it hasn't been explored yet.");
                                break;
                            }
                            // The order carries the empire index, the city GUID, the element, the
                            // position and an empty string.
                            OrderQueueConstruction order = new OrderQueueConstruction(this.City.Empire.Index, this.City.GUID, this.ConstructibleElement, worldPosition, string.Empty);
                            playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
                            IAudioEventService audioEventService = Cyrotor.Unity.Framework.Services.GetService<IAudioEventService>();
                            Cyrotor.Diagnostics.Assert(audioEventService != null);
                            audioEventService.Play2DEvent("Gui/Interface/InGame/DistrictImprovementConstruction");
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

    /// <summary>
    /// Deactivation only detaches and hides the cursor object; the next activation destroys it and
    /// maps a new one.
    /// </summary>
    protected override void OnCursorDeactivate()
    {
        base.OnCursorDeactivate();
        this.HighlightedCursorTarget = null;
        if (this.Cursor != null)
        {
            this.Cursor.transform.parent = null;
            this.Cursor.SetActive(false);
        }
    }

    protected override void OnHighlightChanged(Cyrotor.Unity.View.CursorTarget[] cursorTargets, List<Cyrotor.Unity.View.CursorTarget> highlightedCursorTarget)
    {
        base.OnHighlightChanged(cursorTargets, highlightedCursorTarget);
        if (this.Cursor != null)
        {
            this.Cursor.transform.parent = null;
            this.Cursor.SetActive(false);
        }
        this.HighlightedCursorTarget = null;
        // The first highlighted target wins. E.g. with targets A (not highlighted), B and C (both
        // highlighted), the cursor goes under B and C is ignored.
        for (int i = 0; i < cursorTargets.Length; i++)
        {
            Cyrotor.Unity.View.CursorTarget cursorTarget = cursorTargets[i];
            if (cursorTarget.Highlighted)
            {
                if (this.Cursor != null)
                {
                    this.Cursor.SetActive(true);
                    this.Cursor.transform.parent = cursorTarget.transform;
                    this.Cursor.transform.localPosition = Vector3.zero;
                }
                this.HighlightedCursorTarget = cursorTarget;
                break;
            }
        }
        // The placement counts as valid exactly when a highlighted target was found.
        base.SetValidForMouseCursorKey(this.HighlightedCursorTarget != null);
    }
}
