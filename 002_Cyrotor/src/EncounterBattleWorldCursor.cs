/*
 * Adds a marker to the encounter cursor that shows where the selected battle unit is heading.
 * Activation loads a prefab from Resources and keeps one hidden instance. On each selection
 * change, a WorldBattleUnit on the selected object with a valid TargetedPosition makes the marker
 * move to that tile and appear. Any other selection detaches and hides it. Deactivation destroys
 * the marker and clears the selection before the base class finishes.
 */
using Cyrotor;
using Cyrotor.Encounters;
using Cyrotor.Encounters.WorldGenerator;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using System.Collections.Generic;
using UnityEngine;

public class EncounterBattleWorldCursor : EncounterWorldCursor
{
	private GameObject unitSelectionGameObject;

	public EncounterBattleWorldCursor()
	{
	}

    protected override void OnCursorActivate(params object[] parameters)
    {
        base.OnCursorActivate(parameters);
        var unitSelection3DObject = UnityEngine.Resources.Load(@"Prefabs/Encounters/EncounterBattleWorldCursor_UnitTarget") as GameObject;
        this.unitSelectionGameObject = GameObject.Instantiate(unitSelection3DObject);
        // This checks the instance, not the loaded prefab.
        if (this.unitSelectionGameObject == null)
        {
            Diagnostics.LogError("Can't load the unit selection prefab resources.");
            return;
        }
        this.unitSelectionGameObject.SetActive(false);
    }

    protected override void OnCursorDeactivate()
    {
        if (this.unitSelectionGameObject != null)
        {
            GameObject.Destroy(this.unitSelectionGameObject);
        }
        // The selection is cleared both locally and in CursorTargetService before the base
        // deactivation runs.
        base.Selection = null;
        base.CursorTargetService.Select(null);
        base.OnCursorDeactivate();
    }

    protected override void OnSelectionChanged(Cyrotor.Unity.View.CursorTarget[] cursorTargets, List<Cyrotor.Unity.View.CursorTarget> selectedCursorTarget)
    {
        base.OnSelectionChanged(cursorTargets, selectedCursorTarget);
        if (this.unitSelectionGameObject != null)
        {
            WorldBattleUnit worldBattleUnit = null;
            // When nothing is selected, worldBattleUnit stays null and the marker is hidden below.
            if (base.Selection != null)
            {
                worldBattleUnit = base.Selection.GetComponent<WorldBattleUnit>();
            }
            if (base.GlobalPositionningService != null && worldBattleUnit != null)
            {
                WorldPosition targetedPosition = worldBattleUnit.EncounterUnit.TargetedPosition;
                // An invalid target position, such as a unit with no destination, falls through to
                // the hide branch.
                if (targetedPosition.IsValid)
                {
                    WorldPatch worldPatch = base.GlobalPositionningService.GetWorldPatch(targetedPosition);
                    UnityEngine.Vector3 position = base.GlobalPositionningService.Get3DPosition(targetedPosition);
                    this.unitSelectionGameObject.transform.parent = worldPatch.transform;
                    this.unitSelectionGameObject.transform.position = position;
                    this.unitSelectionGameObject.SetActive(true);
                    return;
                }
            }
            // The marker is detached from its patch and hidden but not destroyed, so the next
            // selection change can reuse it.
            this.unitSelectionGameObject.transform.parent = null;
            this.unitSelectionGameObject.SetActive(false);
        }
    }
}
