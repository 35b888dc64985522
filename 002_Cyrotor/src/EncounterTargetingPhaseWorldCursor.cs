/// <summary>
/// Lets the player pick one of their own battle units during an encounter's targeting phase,
/// preview a move path with the right button, and post an OrderChangeUnitTargeting when the button
/// is released. Setting Selection removes any drawn path and looks up which of the player's
/// Contenders holds the chosen unit. OnCursorDown records a snapshot of the press (the hovered
/// unit, the hovered tile, and whether a path was drawn), OnCursorDrag keeps the path preview in
/// step with the cursor, and OnCursorUp combines that snapshot with the current hover and modifier
/// keys to build the intention. HighlightedBattleUnit comes from OnHighlightChanged, and
/// GeneratePath rebuilds the path only when the hovered tile changes.
/// </summary>
public class EncounterTargetingPhaseWorldCursor : EncounterWorldCursor
{
	/// <summary>
	/// Battle unit under the cursor when the right button went down; a non-null value makes
	/// OnCursorUp build an attack-style intention rather than a move.
	/// </summary>
	private WorldBattleUnitCursorTarget dragStartBattleUnit;

	private WorldPosition dragStartPosition;

	/// <summary>
	/// True when a path was drawn right after the press; OnCursorUp then uses dragStartPosition as
	/// the default destination.
	/// </summary>
	private bool dragStartWorldPathIsValid;

	private global::Cyrotor.Unity.Input.IKeyMappingService keyMapperService;

	protected override WorldBattleUnitCursorTarget Selection
	{
		get
		{
			return base.Selection;
		}
		set
		{
			// Before switching, the drawn path is removed from the renderer so no orphaned preview
			// stays on screen.
			if (this.Selection == value)
			{
				return;
			}
			if (this.Selection != null && this.WorldPath != null)
			{
				if (this.PathRendererService != null)
				{
					this.PathRendererService.RemovePath(this.WorldPath);
				}
				this.WorldPath = null;
			}
			base.Selection = value;
			// Cleared before the search so a contender from the previous selection never survives;
			// it stays null if no contender's garrison holds the new unit.
			this.Contender = null;
			if (this.Selection != null)
			{
				for (int i = 0; i < base.Contenders.Length; i++)
				{
					if (global::System.Linq.Enumerable.Contains<global::Unit>(Contenders[i].Garrison.Units, this.Selection.WorldBattleUnit.Unit))
					{
						this.Contender = base.Contenders[i];
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Path currently previewed for Selection; each time it is dropped, it is first passed to
	/// PathRendererService.RemovePath.
	/// </summary>
	public WorldPath WorldPath { get; set; }

	public WorldBattleUnitCursorTarget HighlightedBattleUnit { get; set; }

	private Contender Contender { get; set; }

	[global::Cyrotor.Unity.Framework.Ancillary]
	private IPathfindingService PathfindingService { get; set; }

	[global::Cyrotor.Unity.Framework.Ancillary]
	private IPathRendererService PathRendererService { get; set; }

	/// <summary>
	/// Tile the current path was requested for; Invalid means no request yet, which forces the next
	/// GeneratePath call to compute.
	/// </summary>
	private WorldPosition WorldPosition { get; set; }

	public EncounterTargetingPhaseWorldCursor()
	{
		this.IsAbleToBackOnLeftClick = true;
		this.IsAbleToBackOnRightClick = false;
		base.IsStatic = false;
		// Unlike the base encounter cursor, this cursor accepts selections, so OnSelectionChanged
		// can set Selection.
		base.AllowSelection = true;
		this.keyMapperService = global::Cyrotor.Unity.Framework.Services.GetService<global::Cyrotor.Unity.Input.IKeyMappingService>();
	}

	protected override void ChangeCursor(global::System.Type cursorType, global::Cyrotor.Unity.View.CursorTarget cursorTarget, global::IGameEntity gameEntity)
	{
		if (gameEntity is global::Encounter && base.Encounter == gameEntity)
		{
			return;
		}
		base.ChangeCursor(cursorType, cursorTarget, gameEntity);
	}

	/// <summary>
	/// Left empty so that this cursor does not switch cursor type on activation or when the
	/// encounter raises a state change.
	/// </summary>
	protected override void ChangeCursorFromEncounterState(global::EncounterState encounterState)
	{
	}

	protected override void GameChange(global::Cyrotor.Unity.Game.IGame game)
	{
		base.GameChange(game);
		if (game != null)
		{
			this.PathfindingService = GameService.Game.Services.GetService<global::IPathfindingService>();
		}
		else
		{
			this.PathfindingService = null;
		}
	}

	protected override void OnCursorActivate(params object[] parameters)
	{
		base.OnCursorActivate(parameters);
		this.Selection = null;
		// Resetting to Invalid makes the first GeneratePath call after activation treat any
		// hovered tile as new.
		this.WorldPosition = global::WorldPosition.Invalid;
	}

	protected override void OnCursorDeactivate()
	{
		base.OnCursorDeactivate();
		this.Selection = null;
		CursorTargetService.Select(null);
		if (this.WorldPath != null)
		{
			this.PathRendererService.RemovePath(this.WorldPath);
			this.WorldPath = null;
		}
	}

	/// <summary>
	/// With no unit under the cursor, or with LeftAlt held, the press previews a path to the
	/// hovered tile; pressing on a unit hides the path instead, because the release will be read as
	/// targeting that unit.
	/// </summary>
	protected override void OnCursorDown(global::Cyrotor.Unity.View.MouseButton mouseButton, global::Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorDown(mouseButton, cursorTargets);
		switch (mouseButton)
		{
		case global::Cyrotor.Unity.View.MouseButton.Right:
			if (this.HighlightedBattleUnit == null || global::UnityEngine.Input.GetKey(global::UnityEngine.KeyCode.LeftAlt))
			{
				this.GeneratePath();
			}
			else if (this.WorldPath != null)
			{
				this.PathRendererService.RemovePath(this.WorldPath);
				this.WorldPath = null;
				this.WorldPosition = global::WorldPosition.Invalid;
			}
			// Snapshot read by OnCursorUp, for example a press on an empty tile in the battle zone
			// leaves dragStartBattleUnit null, dragStartPosition at that tile and
			// dragStartWorldPathIsValid true.
			this.dragStartBattleUnit = this.HighlightedBattleUnit;
			this.dragStartPosition = WorldCursor.HighlightedWorldPosition;
			this.dragStartWorldPathIsValid = this.WorldPath != null;
			break;
		}
	}

	/// <summary>
	/// Repeats the press logic on every right-button drag, but leaves the press snapshot as it was.
	/// </summary>
	protected override void OnCursorDrag(global::Cyrotor.Unity.View.MouseButton mouseButton, global::Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorDrag(mouseButton, cursorTargets);
		switch (mouseButton)
		{
		case global::Cyrotor.Unity.View.MouseButton.Right:
			if (this.HighlightedBattleUnit == null || global::UnityEngine.Input.GetKey(global::UnityEngine.KeyCode.LeftAlt))
			{
				this.GeneratePath();
			}
			else if (this.WorldPath != null)
			{
				this.PathRendererService.RemovePath(this.WorldPath);
				this.WorldPath = null;
				this.WorldPosition = global::WorldPosition.Invalid;
			}
			break;
		}
	}

	protected override void OnCursorUp(global::Cyrotor.Unity.View.MouseButton mouseButton, global::Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorUp(mouseButton, cursorTargets);
		switch (mouseButton)
		{
		case global::Cyrotor.Unity.View.MouseButton.Right:
		{
			// Only units belonging to the active player's empire can receive orders; any other
			// release does nothing.
			if (this.Selection == null || this.Selection.WorldBattleUnit.EncounterUnit.Contender.Garrison.Empire != this.PlayerControllerRepositoryService.ActivePlayerController.Empire)
			{
				break;
			}
			global::UnitTargetingIntention targetingIntention = this.Selection.WorldBattleUnit.EncounterUnit.GetTargetingIntention();
			// Releasing the force-move key over the selected unit itself posts an order with no
			// intention, which clears its targeting.
			if (this.HighlightedBattleUnit == this.Selection && this.keyMapperService.GetKeyUp(global::Cyrotor.Unity.Input.KeyAction.ControlBindingsForceMove))
			{
				global::OrderChangeUnitTargeting clearOrder = new global::OrderChangeUnitTargeting(this.Encounter.GUID, this.Contender.GUID, this.Selection.WorldBattleUnit.Unit.GUID);
				this.PlayerControllerRepositoryService.ActivePlayerController.PostOrder(clearOrder);
				break;
			}
			// These modifier branches apply only when the unit already holds an intention;
			// otherwise the plain release logic below runs.
			if (targetingIntention != null && (this.keyMapperService.GetKeyUp(global::Cyrotor.Unity.Input.KeyAction.ControlBindingsForceMove) || this.keyMapperService.GetKeyUp(global::Cyrotor.Unity.Input.KeyAction.ControlBindingsMultiTargeting)))
			{
				if (this.keyMapperService.GetKeyUp(global::Cyrotor.Unity.Input.KeyAction.ControlBindingsForceMove))
				{
					// Force-move builds a move intention, using the press tile if a path was drawn
					// then, a hovered valid target as the target, or otherwise the current path
					// end. If no destination is valid, the posted intention is null even when a
					// target was found.
					global::WorldPosition forcedDestination = global::WorldPosition.Invalid;
					global::UnitTargetingIntention forcedMoveIntention = null;
					global::UnitTargetingIntention forcedTargetIntention = null;
					if (this.dragStartWorldPathIsValid)
					{
						forcedDestination = this.dragStartPosition;
					}
					if (this.HighlightedBattleUnit != null && this.IsTargetValidForUnit(this.Selection, this.HighlightedBattleUnit))
					{
						forcedTargetIntention = new global::UnitTargetingIntention(this.Selection.WorldBattleUnit.Unit.GUID, this.HighlightedBattleUnit.WorldBattleUnit.Unit.GUID, this.HighlightedBattleUnit.WorldBattleUnit.WorldPosition, null);
					}
					else if (this.WorldPath != null)
					{
						forcedDestination = this.WorldPosition;
					}
					if (forcedDestination.IsValid)
					{
						forcedMoveIntention = new global::UnitTargetingIntention(this.Selection.WorldBattleUnit.Unit.GUID, forcedDestination, forcedTargetIntention);
					}
					global::OrderChangeUnitTargeting forceMoveOrder = new global::OrderChangeUnitTargeting(this.Encounter.GUID, this.Contender.GUID, this.Selection.WorldBattleUnit.Unit.GUID, forcedMoveIntention);
					this.PlayerControllerRepositoryService.ActivePlayerController.PostOrder(forceMoveOrder);
					break;
				}
				// Multi-targeting edits the existing intention object in place; its secondary is
				// cleared here and stays cleared even if nothing is posted below.
				targetingIntention.SecondaryIntention = null;
				bool hasSecondaryIntention = false;
				// A unit-targeting intention gains a follow-up move to the previewed tile, and the
				// preview is then removed. A position-targeting intention gains an attack on the
				// hovered unit if that unit is a valid target.
				if (this.WorldPath != null && targetingIntention.TargetingOnUnit)
				{
					targetingIntention.SecondaryIntention = new global::UnitTargetingIntention(this.Selection.WorldBattleUnit.Unit.GUID, this.WorldPosition, null);
					hasSecondaryIntention = true;
					this.PathRendererService.RemovePath(this.WorldPath);
					this.WorldPath = null;
					this.WorldPosition = global::WorldPosition.Invalid;
				}
				else if (this.HighlightedBattleUnit != null && this.HighlightedBattleUnit.WorldBattleUnit != null && this.Selection != null && this.Selection.WorldBattleUnit != null && this.Selection.WorldBattleUnit.EncounterUnit != null && this.Selection.WorldBattleUnit.EncounterUnit.IsUnitValidAsTarget(this.HighlightedBattleUnit.WorldBattleUnit.EncounterUnit) && !targetingIntention.TargetingOnUnit)
				{
					targetingIntention.SecondaryIntention = new global::UnitTargetingIntention(this.Selection.WorldBattleUnit.Unit.GUID, this.HighlightedBattleUnit.WorldBattleUnit.Unit.GUID, this.HighlightedBattleUnit.WorldBattleUnit.WorldPosition, null);
					hasSecondaryIntention = true;
				}
				if (hasSecondaryIntention)
				{
					global::OrderChangeUnitTargeting multiTargetingOrder = new global::OrderChangeUnitTargeting(this.Encounter.GUID, this.Contender.GUID, this.Selection.WorldBattleUnit.Unit.GUID, targetingIntention);
					this.PlayerControllerRepositoryService.ActivePlayerController.PostOrder(multiTargetingOrder);
					break;
				}
				break;
			}
			// Plain release. If the press began on a unit, the intention targets that unit when it
			// is valid; a valid hovered unit at release replaces it. Releasing over empty ground
			// with a path instead adds a follow-up move, for example press on enemy A and release
			// on a reachable tile gives "attack A, then move to the tile".
			global::UnitTargetingIntention newIntention = null;
			if (this.dragStartBattleUnit != null)
			{
				global::WorldBattleUnit targetBattleUnit = null;
				global::UnitTargetingIntention followUpIntention = null;
				if (this.IsTargetValidForUnit(this.Selection, this.dragStartBattleUnit))
				{
					targetBattleUnit = this.dragStartBattleUnit.WorldBattleUnit;
				}
				if (this.HighlightedBattleUnit == null && this.WorldPath != null)
				{
					followUpIntention = new global::UnitTargetingIntention(this.Selection.WorldBattleUnit.Unit.GUID, this.WorldPosition, null);
				}
				else if (this.IsTargetValidForUnit(this.Selection, this.HighlightedBattleUnit))
				{
					targetBattleUnit = this.HighlightedBattleUnit.WorldBattleUnit;
				}
				if (targetBattleUnit != null)
				{
					newIntention = new global::UnitTargetingIntention(this.Selection.WorldBattleUnit.Unit.GUID, targetBattleUnit.Unit.GUID, targetBattleUnit.WorldPosition, followUpIntention);
				}
			}
			else
			{
				// If the press began on ground, the intention is a move to the press tile or to
				// the current path end, with an optional attack on a valid hovered unit; no valid
				// destination leaves the intention null.
				global::WorldPosition destination = global::WorldPosition.Invalid;
				global::UnitTargetingIntention targetIntention = null;
				if (this.dragStartWorldPathIsValid)
				{
					destination = this.dragStartPosition;
				}
				if (this.HighlightedBattleUnit != null && this.IsTargetValidForUnit(this.Selection, this.HighlightedBattleUnit))
				{
					targetIntention = new global::UnitTargetingIntention(this.Selection.WorldBattleUnit.Unit.GUID, this.HighlightedBattleUnit.WorldBattleUnit.Unit.GUID, this.HighlightedBattleUnit.WorldBattleUnit.WorldPosition, null);
				}
				else if (this.WorldPath != null)
				{
					destination = this.WorldPosition;
				}
				if (destination.IsValid)
				{
					newIntention = new global::UnitTargetingIntention(this.Selection.WorldBattleUnit.Unit.GUID, destination, targetIntention);
				}
			}
			// Posted even when newIntention is null, in which case the order carries no intention.
			global::OrderChangeUnitTargeting targetingOrder = new global::OrderChangeUnitTargeting(this.Encounter.GUID, this.Contender.GUID, this.Selection.WorldBattleUnit.Unit.GUID, newIntention);
			this.PlayerControllerRepositoryService.ActivePlayerController.PostOrder(targetingOrder);
			break;
		}
		}
	}

	protected override void OnHighlightChanged(global::Cyrotor.Unity.View.CursorTarget[] cursorTargets, global::System.Collections.Generic.List<global::Cyrotor.Unity.View.CursorTarget> highlightedCursorTarget)
	{
		base.OnHighlightChanged(cursorTargets, highlightedCursorTarget);
		// The first highlighted battle unit wins; any later ones in the list are ignored.
		for (int i = 0; i < highlightedCursorTarget.Count; i++)
		{
			if (highlightedCursorTarget[i] is global::WorldBattleUnitCursorTarget)
			{
				this.HighlightedBattleUnit = highlightedCursorTarget[i] as global::WorldBattleUnitCursorTarget;
				return;
			}
		}
		this.HighlightedBattleUnit = null;
	}

	protected override void WorldViewTechniqueChange(global::WorldViewTechnique technique)
	{
		base.WorldViewTechniqueChange(technique);
		if (technique != null)
		{
			this.PathRendererService = technique.GetService<IPathRendererService>();
		}
		else
		{
			this.PathRendererService = null;
		}
	}

	/// <summary>
	/// Null-guards both sides, then defers to EncounterUnit.IsUnitValidAsTarget; any missing link
	/// yields false.
	/// </summary>
	private bool IsTargetValidForUnit(global::WorldBattleUnitCursorTarget unit, global::WorldBattleUnitCursorTarget target)
	{
		return target != null && target.WorldBattleUnit != null && unit != null && unit.WorldBattleUnit != null && unit.WorldBattleUnit.EncounterUnit != null && unit.WorldBattleUnit.EncounterUnit.IsUnitValidAsTarget(target.WorldBattleUnit.EncounterUnit);
	}

	private void GeneratePath()
	{
		// With no selection there is nothing to path from, so any leftover preview is removed.
		if (this.Selection == null)
		{
			if (this.WorldPath != null)
			{
				this.PathRendererService.RemovePath(this.WorldPath);
				this.WorldPath = null;
			}
			return;
		}
		// Comparing against the stored tile means dragging within one tile reuses the existing
		// path without calling the pathfinder.
		if (WorldCursor.HighlightedWorldPosition != this.WorldPosition)
		{
			this.WorldPosition = WorldCursor.HighlightedWorldPosition;
			if (this.WorldPath != null)
			{
				this.PathRendererService.RemovePath(this.WorldPath);
				this.WorldPath = null;
			}
			// Hovering the unit's own tile gives no path, so the release will see WorldPath as
			// null.
			if (this.WorldPosition == this.Selection.WorldBattleUnit.WorldPosition)
			{
				this.WorldPath = null;
			}
			else
			{
				global::PathfindingResult pathfindingResult = null;
				// Tiles outside the battle zone are still stored in WorldPosition but get no path,
				// so OnCursorUp does not use them as destinations.
				if (base.Encounter.BattleZone.Contains(this.WorldPosition))
				{
					pathfindingResult = this.PathfindingService.FindPath(this.Selection.WorldBattleUnit.Unit, this.Selection.WorldBattleUnit.WorldPosition, this.WorldPosition, PathfindingManager.RequestMode.Default, null, global::PathfindingFlags.IgnoreArmies | global::PathfindingFlags.IgnoreOtherEmpireDistrict | global::PathfindingFlags.IgnoreDiplomacy | global::PathfindingFlags.IgnoreEncounterAreas | global::PathfindingFlags.IgnoreFogOfWar | global::PathfindingFlags.IgnorePOI | global::PathfindingFlags.IgnoreSieges, null);
				}
				if (pathfindingResult != null)
				{
					if (this.WorldPath == null)
					{
						this.WorldPath = new global::WorldPath();
					}
					this.WorldPath.Build(pathfindingResult, this.Selection.WorldBattleUnit.Unit.GetPropertyValue(global::SimulationProperties.MovementRatio), 20, false);
				}
			}
		}
	}
}
