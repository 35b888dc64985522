/*
 * A world cursor that places a unit prefab on the highlighted tile when clicked. The click handler
 * returns quietly at each missing piece in turn: a negative tile index, no view service or current
 * view, a view that is not a WorldView, no position service, or no prefab. Only a missing world
 * patch is logged as an error.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using UnityEngine;

public class UnitSpawnCursor : WorldCursor
{
    public UnitSpawnCursor()
    {
        this.LayerMask = 0;
        this.Click += new EventHandler<CursorTargetMouseEventArgs>(this.UnitSpawnCursor_Click);
    }

    private void UnitSpawnCursor_Click(object sender, CursorTargetMouseEventArgs e)
    {
        // Only the lower bound of the row and column is checked here.
        if (WorldCursor.HighlightedWorldPosition.Row < 0 || WorldCursor.HighlightedWorldPosition.Column < 0)
        {
            return;
        }

        Diagnostics.Log("Spawn unit on tile " + WorldCursor.HighlightedWorldPosition.Row + "," + WorldCursor.HighlightedWorldPosition.Column + ".");

        var viewService = Services.GetService<IViewService>();
        if (viewService == null || viewService.CurrentView == null)
        {
            return;
        }

        var worldView = viewService.CurrentView as WorldView;
        if (worldView == null)
        {
            return;
        }

        var positionService = worldView.CurrentWorldViewTechnique.Services.GetService<IGlobalPositionningService>();
        if(positionService == null)
        {
            return;
        }

        // Instantiate Unit
        var unitObject = Resources.Load("#Temp Assets/#FantassinPrefab");
        
        if (unitObject != null)
        {
            var patch = positionService.GetWorldPatch(WorldCursor.HighlightedWorldPosition);
            if (patch == null)
            {
                Diagnostics.LogError("We cannot attach a unity to an instance of WorldPatch equals to null.");
                return;
            }

            var unit = UnityEngine.Object.Instantiate(unitObject) as GameObject;
            // The unit is parented to the tile's patch and then placed at the tile's 3D position
            // in world coordinates.
            unit.transform.parent = patch.transform;
            unit.transform.position = positionService.Get3DPosition(WorldCursor.HighlightedWorldPosition);
            // Setting the cursor layer before UnitCursorTarget is added lets that component's
            // start-up layer check pass. Only the root object's layer changes.
            unit.layer = UnityEngine.LayerMask.NameToLayer(WorldCursor.LayerName);
            // A prefab that already carries UnitCursorTarget keeps its own and does not get a
            // second one.
            if (unit.GetComponent<UnitCursorTarget>() == null)
            {
                unit.AddComponent<UnitCursorTarget>();
            }
        }
    }
}
