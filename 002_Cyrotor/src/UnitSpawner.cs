/*
 * Debug input helper for cursors and world views. Start polls once per frame until the cursor
 * service is found. Until then, Update and OnGUI do nothing. Holding LeftShift or LeftControl
 * switches to UnitSpawnCursor, and releasing either key switches back to WorldCursor. Releasing
 * Tab toggles the world view between its "3D" and "2D" techniques, and OnGUI prints the current
 * cursor type.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using System.Collections;
using UnityEngine;

public class UnitSpawner : Cyrotor.Unity.Framework.Behaviour
{
    private ICursorService cursorService;

    protected override IEnumerator Start()
    {
        // The base Start coroutine runs to completion before the service lookup begins.
        yield return base.StartCoroutine(base.Start());
        while (this.cursorService == null)
        {
            this.cursorService = Services.GetService<ICursorService>();
            // Yielding null waits one frame between lookups, so polling does not stall the frame.
            yield return null;
        }
    }

    // Update is called once per frame
    protected virtual void Update()
    {
        if (this.cursorService == null)
        {
            return;
        }
        Cursor currentCursor = this.cursorService.CurrentCursor;
        // The type check stops the spawn cursor from being reloaded while it is already active.
        if (Input.GetKeyDown(KeyCode.LeftShift) && (currentCursor == null || !(currentCursor is UnitSpawnCursor)))
        {
            this.cursorService.ChangeCursor(typeof(UnitSpawnCursor));
        }
        else if (Input.GetKeyUp(KeyCode.LeftShift) && currentCursor != null && currentCursor is UnitSpawnCursor)
        {
            this.cursorService.ChangeCursor(typeof(WorldCursor));
        }
        // Control is checked on its own, so either key alone gives the same switch.
        if (Input.GetKeyDown(KeyCode.LeftControl) && (currentCursor == null || !(currentCursor is UnitSpawnCursor)))
        {
            this.cursorService.ChangeCursor(typeof(UnitSpawnCursor));
        }
        else if (Input.GetKeyUp(KeyCode.LeftControl) && currentCursor != null && currentCursor is UnitSpawnCursor)
        {
            this.cursorService.ChangeCursor(typeof(WorldCursor));
        }
        if (Input.GetKeyUp(KeyCode.Tab))
        {
            IViewService service = Services.GetService<IViewService>();
            Diagnostics.Assert(service != null);
            WorldView worldView = service.CurrentView as WorldView;
            if (worldView != null)
            {
                // Any technique name other than "3D", not just "2D", reloads "3D".
                if (worldView.CurrentWorldViewTechniqueName == "3D")
                {
                    worldView.ReloadWorldViewTechnique("2D");
                }
                else
                {
                    worldView.ReloadWorldViewTechnique("3D");
                }
            }
        }
    }

    void OnGUI()
    {
        if (this.cursorService != null && this.cursorService.CurrentCursor != null)
        {
            // Drawn in a 200 by 100 box at the top-left corner, at position 10,10.
            GUI.Label(new Rect(10, 10, 200, 100), "Current Cursor : " + this.cursorService.CurrentCursor.GetType());
        }
    }
}
