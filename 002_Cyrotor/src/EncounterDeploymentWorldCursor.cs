/*
 * Lets the player move or swap their units while an encounter is in its deployment phase.
 * Selection picks a battle unit and records the first contender whose garrison holds it. Holding
 * or dragging the right button previews a path from that unit to the hovered tile, and the path is
 * kept inside the contender's deployment area. Releasing the button posts an order: a swap if
 * another battle unit is under the cursor, otherwise a move to the path's destination. The preview
 * path, the cached hover position and the selection state are shared between the mouse handlers,
 * and each release clears them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Framework.Plugin;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Utils;
using Cyrotor.Unity.View;
using UnityEngine;

public class EncounterDeploymentWorldCursor : EncounterWorldCursor
{
    public EncounterDeploymentWorldCursor()
    {
        // Left clicks go through the base cursor's selection handling, which sets Selection and so
        // the contender.
        base.AllowSelection = true;
    }

    /// <summary>
    /// The preview path currently handed to the path renderer. It is null when no route is shown,
    /// and OnCursorUp posts an order only when it is non-null.
    /// </summary>
    public WorldPath WorldPath
    {
        get;
        set;
    }

    protected override WorldBattleUnitCursorTarget Selection
    {
        get
        {
            return base.Selection;
        }
        set
        {
            // Assigning the same target again returns early, so the preview path stays intact.
            if (base.Selection == value)
            {
                return;
            }
            // A path always belongs to the previous selection, so it is taken off screen and
            // dropped before the selection changes.
            if (base.Selection != null && this.WorldPath != null)
            {
                if (PathRendererService != null)
                {
                    PathRendererService.RemovePath(this.WorldPath);
                }
                this.WorldPath = null;
            }
            base.Selection = value;
            // The contender is looked up again for each new selection. If no contender's garrison
            // contains the unit, it stays null, and later paths are then not limited to a
            // deployment area.
            this.Contender = null;
            if (Selection != null)
            {
                for (int i = 0; i < this.Contenders.Length; i++)
                {
                    if (this.Contenders[i].Garrison.Units.Contains(Selection.WorldBattleUnit.Unit))
                    {
                        this.Contender = this.Contenders[i];
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Kept in step by OnHighlightChanged. When it is non-null on release, a swap is posted instead
    /// of a move.
    /// </summary>
    public WorldBattleUnitCursorTarget HighlightedBattleUnit
    {
        get;
        set;
    }

    private Contender Contender
    {
        get;
        set;
    }

    [Ancillary]
    private IPathfindingService PathfindingService
    {
        get;
        set;
    }

    [Ancillary]
    private IPathRendererService PathRendererService
    {
        get;
        set;
    }

    /// <summary>
    /// The tile that the current preview path was computed for. It lets GeneratePath skip
    /// pathfinding while the cursor stays on the same tile.
    /// </summary>
    private WorldPosition WorldPosition
    {
        get;
        set;
    }

    public override void LateUpdate()
    {
        base.LateUpdate();
    }

    protected override void ChangeCursor(Type cursorType, Cyrotor.Unity.View.CursorTarget cursorTarget, IGameEntity gameEntity)
    {
        // Cursor changes aimed at this cursor's own encounter are ignored, so hovering the
        // encounter does not replace the deployment cursor.
        if (gameEntity is Encounter && this.Encounter == gameEntity)
        {
            return;
        }
        base.ChangeCursor(cursorType, cursorTarget, gameEntity);
    }

    protected override void GameChange(IGame game)
    {
        base.GameChange(game);
        // The pathfinding service comes from the game, so it is only available while a game
        // exists. GeneratePath and OnCursorUp depend on it.
        if (game != null)
        {
            this.PathfindingService = GameService.Game.Services.GetService<IPathfindingService>();
            return;
        }
        this.PathfindingService = null;
    }

    protected override void OnCursorActivate(params object[] parameters)
    {
        base.OnCursorActivate(parameters);
        this.Selection = null;
        // Invalid never equals a real hovered tile, so the first drag after activation always
        // computes a path.
        this.WorldPosition = WorldPosition.Invalid;
    }

    protected override void OnCursorClick(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
    {
        base.OnCursorClick(mouseButton, cursorTargets);
    }

    protected override void OnCursorDeactivate()
    {
        base.OnCursorDeactivate();
        this.Selection = null;
        // Also clears the highlight kept by the target service, so nothing stays selected after
        // the cursor is switched away.
        CursorTargetService.Select(null);
    }

    protected override void OnCursorDown(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
    {
        base.OnCursorDown(mouseButton, cursorTargets);
        MouseButton mouseButton2 = mouseButton;
        // Pressing the right button draws a preview at once, before any drag happens.
        if (mouseButton2 == MouseButton.Right)
        {
            this.GeneratePath();
            return;
        }
    }

    protected override void OnCursorDrag(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
    {
        base.OnCursorDrag(mouseButton, cursorTargets);
        MouseButton mouseButton2 = mouseButton;
        if (mouseButton2 == MouseButton.Right)
        {
            this.GeneratePath();
            return;
        }
    }

    protected override void OnCursorUp(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
    {
        base.OnCursorUp(mouseButton, cursorTargets);
        MouseButton mouseButton2 = mouseButton;
        // Only a right-button release commits a deployment. Left releases are left to the base
        // class.
        if (mouseButton2 != MouseButton.Right)
        {
            return;
        }
        if (this.WorldPath != null)
        {
            // Without an active player or a contender there is nothing to post. The preview is
            // still cleared below.
            if (this.PlayerControllerRepositoryService != null && this.PlayerControllerRepositoryService.ActivePlayerController != null && this.Contender != null)
            {
                if (this.HighlightedBattleUnit != null)
                {
                    // Checks that the highlighted unit can reach the selected unit's tile inside
                    // the battle zone. Only then is a swap of the two units posted.
                    PathfindingResult pathfindingResult = this.PathfindingService.FindPath(this.HighlightedBattleUnit.WorldBattleUnit.Unit, this.HighlightedBattleUnit.WorldBattleUnit.WorldPosition, this.Selection.WorldBattleUnit.WorldPosition, PathfindingManager.RequestMode.Default, new PathfindingWorldContext(this.Contender.Deployment.BattleZone, null), PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreOtherEmpireDistrict | PathfindingFlags.IgnoreDiplomacy | PathfindingFlags.IgnoreEncounterAreas | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnorePOI | PathfindingFlags.IgnoreSieges, null);
                    if (pathfindingResult != null)
                    {
                        var order = new OrderSwapUnitDeployment(this.Encounter.GUID, this.Contender.GUID, this.Selection.WorldBattleUnit.Unit.GUID, this.HighlightedBattleUnit.WorldBattleUnit.Unit.GUID);
                        this.PlayerControllerRepositoryService.ActivePlayerController.PostOrder(order);
                    }
                }
                else
                {
                    // Moves the selected unit to the end of the previewed path, which GeneratePath
                    // kept inside the deployment area.
                    var order = new OrderChangeUnitDeployment(this.Encounter.GUID, this.Contender.GUID, this.Selection.WorldBattleUnit.Unit.GUID, this.WorldPath.Destination);
                    this.PlayerControllerRepositoryService.ActivePlayerController.PostOrder(order);
                }
                // The sound plays after either branch, even when the swap pathfinding fails and no
                // order is posted.
                IAudioEventService audioEventService = Services.GetService<IAudioEventService>();
                Diagnostics.Assert(audioEventService != null);
                audioEventService.Play2DEvent("Gui/Interface/InGame/OrderAttack");
            }
            this.PathRendererService.RemovePath(this.WorldPath);
            this.WorldPath = null;
            // Resetting the cached tile makes the next right press recompute a path, even on the
            // same tile.
            this.WorldPosition = WorldPosition.Invalid;
            return;
        }
    }

    protected override void OnHighlightChanged(Cyrotor.Unity.View.CursorTarget[] cursorTargets, List<Cyrotor.Unity.View.CursorTarget> highlightedCursorTarget)
    {
        base.OnHighlightChanged(cursorTargets, highlightedCursorTarget);
        // Takes the first battle-unit target among the highlighted ones. If none are found, it
        // falls through and clears the field.
        for (int i = 0; i < highlightedCursorTarget.Count; i++)
        {
            if (highlightedCursorTarget[i] is WorldBattleUnitCursorTarget)
            {
                this.HighlightedBattleUnit = (highlightedCursorTarget[i] as WorldBattleUnitCursorTarget);
                return;
            }
        }
        this.HighlightedBattleUnit = null;
    }

    protected override void WorldViewTechniqueChange(WorldViewTechnique technique)
    {
        base.WorldViewTechniqueChange(technique);
        // The path renderer belongs to the current world view technique, so it is replaced
        // whenever the technique changes.
        if (technique != null)
        {
            this.PathRendererService = technique.GetService<IPathRendererService>();
            return;
        }
        this.PathRendererService = null;
    }

    private void GeneratePath()
    {
        // With nothing selected, a leftover preview is removed and no pathfinding is done.
        if (this.Selection == null)
        {
            if (this.WorldPath != null)
            {
                this.PathRendererService.RemovePath(this.WorldPath);
                this.WorldPath = null;
            }
            return;
        }
        // Pathfinding runs only when the hovered tile changes. Repeated drag events over one tile
        // reuse the current path.
        if (WorldCursor.HighlightedWorldPosition != this.WorldPosition)
        {
            this.WorldPosition = WorldCursor.HighlightedWorldPosition;
            if (this.WorldPath != null)
            {
                this.PathRendererService.RemovePath(this.WorldPath);
            }
            // Pointing at the unit's own tile shows no path, so a release there posts no order.
            if (this.WorldPosition == this.Selection.WorldBattleUnit.WorldPosition)
            {
                this.WorldPath = null;
                return;
            }
            PathfindingResult pathfindingResult = null;
            if (this.Contender != null)
            {
                // Tiles outside the contender's deployment area leave the result null, so the
                // preview disappears instead of offering an illegal spot.
                if (this.Contender.Deployment.DeploymentArea.Contains(this.WorldPosition))
                {
                    pathfindingResult = this.PathfindingService.FindPath(this.Selection.WorldBattleUnit.Unit, this.Selection.WorldBattleUnit.WorldPosition, this.WorldPosition, PathfindingManager.RequestMode.Default, new PathfindingWorldContext(this.Contender.Deployment.BattleZone, null), PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreOtherEmpireDistrict | PathfindingFlags.IgnoreDiplomacy | PathfindingFlags.IgnoreEncounterAreas | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnorePOI | PathfindingFlags.IgnoreSieges, null);
                }
            }
            else
            {
                // When the unit has no contender, the search runs without a battle-zone context
                // and without the deployment-area check.
                pathfindingResult = this.PathfindingService.FindPath(this.Selection.WorldBattleUnit.Unit, this.Selection.WorldBattleUnit.WorldPosition, this.WorldPosition, PathfindingManager.RequestMode.Default, null, PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreOtherEmpireDistrict | PathfindingFlags.IgnoreDiplomacy | PathfindingFlags.IgnoreEncounterAreas | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnorePOI | PathfindingFlags.IgnoreSieges, null);
            }
            if (pathfindingResult != null)
            {
                if (this.WorldPath == null)
                {
                    this.WorldPath = new WorldPath();
                }
                // The existing WorldPath object is reused when present. It is rebuilt from the new
                // result using the unit's movement ratio, then rendered from the unit's current
                // tile.
                this.WorldPath.Build(pathfindingResult, this.Selection.WorldBattleUnit.Unit.GetPropertyValue(SimulationProperties.MovementRatio), 20, true);
                this.PathRendererService.RenderPath(this.WorldPath, this.Selection.WorldBattleUnit.WorldPosition);
            }
            else
            {
                // The old path was already removed from the renderer above, so only the reference
                // needs dropping.
                this.WorldPath = null;
            }
        }
    }
}
