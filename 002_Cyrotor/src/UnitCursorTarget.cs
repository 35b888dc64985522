/*
 * Colors a unit's skinned mesh to show its cursor state: red when selected, yellow when
 * highlighted and white otherwise. Start checks the object's layer, routes both state events to
 * one refresh method and caches the materials that the refresh recolors.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.View;
using UnityEngine;

public class UnitCursorTarget : CursorTarget
{
    private Material[] unitMaterials;

    protected override IEnumerator Start()
    {
        yield return this.StartCoroutine(base.Start());
        // The object must be on the cursor's layer, but a mismatch is only logged and start-up
        // continues.
        var layer = LayerMask.NameToLayer(WorldCursor.LayerName);
        if (this.gameObject.layer != layer)
        {
            Diagnostics.LogError("A GameObject with UnitCursorTarget behavior need to be in layer CursorTarget to work.");
        }
        this.HighlightChanged += new System.EventHandler<CursorTargetEventArgs>(this.UnitCursorTarget_HighlightChanged);
        this.SelectionChanged += new System.EventHandler<CursorTargetEventArgs>(this.UnitCursorTarget_SelectionChanged);
        
        // Only the first skinned mesh renderer found in this object or its children is recolored.
        var skinnedMeshRenderer = this.gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
        Diagnostics.Assert(skinnedMeshRenderer != null);
        // Renderer.materials gives this renderer its own material instances, so later color
        // changes affect this unit only.
        this.unitMaterials = skinnedMeshRenderer.materials;
        Diagnostics.Assert(this.unitMaterials != null);
    }

    private void UnitCursorTarget_SelectionChanged(object sender, CursorTargetEventArgs e)
    {
        this.RefreshUnitMaterial();
    }

    private void UnitCursorTarget_HighlightChanged(object sender, CursorTargetEventArgs e)
    {
        this.RefreshUnitMaterial();
    }

    private void RefreshUnitMaterial()
    {
        // Selection takes priority over highlighting, so a unit that is both stays red. Both
        // events call this method, so the color always follows the combined state.
        if (this.Selected)
        {
            for (int i = 0; i < this.unitMaterials.Length; i++)
            {
                this.unitMaterials[i].color = Color.red;
            }
        }
        else if (this.Highlighted)
        {
            for (int i = 0; i < this.unitMaterials.Length; i++)
            {
                this.unitMaterials[i].color = Color.yellow;
            }
        }
        else
        {
            for (int i = 0; i < this.unitMaterials.Length; i++)
            {
                this.unitMaterials[i].color = Color.white;
            }
        }
    }
}
