/*
 * Runs a world-map cursor that picks a destination for an army's teleport action. On activation it
 * reads the action and, for hero-led transfers, the units to move from the parameters, then places
 * destination markers on every valid target and an arrow object at the army. Highlight changes aim
 * the arrow and update the caption, and a left click executes the action on the target found at
 * the highlighted position. The targets list filled at activation is the shared state that click
 * and highlight handlers search, and deactivation or a game change destroys the markers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Graphics.Rendering;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Scenario;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;

/// <summary>
/// Raises CaptionChanged whenever the caption key changes, so a caption display can refresh while
/// the cursor stays active.
/// </summary>
public class ArmyActionTeleportWorldCursor : ArmyActionWorldCursor, IWorldPlacementCursorWithCaption, IWorldPlacementCursorWithDynamicCaption
{
	private const string TeleportToCityText = "%ArmyTeleportCursorCaption";

	private const string TeleportToCityOrArmyText = "%ArmyTeleportCursorCaption2";

	private const string NoFreeSlotsInTargetArmyText = "%ArmyTeleportCursorCaption3";

	private static readonly string TeleportCursorOriginMapping = "TeleportCursor.Origin";

	private static readonly string TeleportCursorDestinationMapping = "TeleportCursor.Destination";

	/// <summary>
	/// Set only in OnCursorActivate; it decides which caption key the highlight handler falls back
	/// to and whether it checks army slots.
	/// </summary>
	private bool transferToHeroLedArmyAllowed;

	/// <summary>
	/// Destination marker objects owned by this cursor; DestroyHighlights destroys and clears them.
	/// </summary>
	protected List<GameObject> gameObjects = new List<GameObject>();

	/// <summary>
	/// Filled by CreateHighlights and later searched by world position to turn a highlighted marker
	/// back into the entity it marks.
	/// </summary>
	protected List<IGameEntity> targets = new List<IGameEntity>();

	protected List<StaticString> failureFlags = new List<StaticString>();

	private string captionText = string.Empty;

	string IWorldPlacementCursorWithCaption.CaptionText => captionText;

	[Ancillary]
	protected IGameEntityRepositoryService GameEntityRepositoryService { get; private set; }

	[Ancillary]
	protected IWorldEntityMappingService WorldEntityMappingService { get; private set; }

	[Ancillary]
	protected IWorldPositionningService WorldPositionningService { get; private set; }

	private GameObject Cursor { get; set; }

	private Cyrotor.Unity.View.CursorTarget HighlightedCursorTarget { get; set; }

	private WorldPosition SourcePosition { get; set; }

	private GameEntityGUID[] UnitsToTransferGuids { get; set; }

	private int UnitsToTransferSlotCount { get; set; }

	public event EventHandler CaptionChanged;

	public ArmyActionTeleportWorldCursor()
	{
		IsStatic = true;
		IsAbleToBackOnLeftClick = false;
		AllowSelection = false;
		// Builds a mask with only that layer's bit set; for example, layer index 9 gives 1 << 9 =
		// 512.
		base.LayerMask = 1 << LayerMask.NameToLayer(TransferUnitWorldPlacementCursor.LayerName);
		captionText = "%ArmyTeleportCursorCaption";
		transferToHeroLedArmyAllowed = false;
	}

	public void ChangeCaption(string newCaption)
	{
		// The event fires only on a real change, so repeated highlight updates with the same key
		// do not notify listeners.
		if (!captionText.Equals(newCaption))
		{
			captionText = newCaption;
			if (this.CaptionChanged != null)
			{
				this.CaptionChanged(this, null);
			}
		}
	}

	protected virtual void CreateHighlights()
	{
		if (base.ArmyAction == null)
		{
			return;
		}
		// Both lists are cleared before FillTargets because it appends to them; gameObjects is not
		// cleared here, so callers run DestroyHighlights first, as ResetHightlights does.
		targets.Clear();
		failureFlags.Clear();
		(base.ArmyAction as IArmyActionWithTargetSelection).FillTargets(Army, targets, ref failureFlags);
		if (targets.Count == 0)
		{
			return;
		}
		using List<IGameEntity>.Enumerator enumerator = targets.GetEnumerator();
		while (enumerator.MoveNext())
		{
			// Entities without a world position, or with an invalid one, get no marker but stay in
			// targets.
			IGameEntityWithWorldPosition gameEntityWithWorldPosition = enumerator.Current as IGameEntityWithWorldPosition;
			if (gameEntityWithWorldPosition == null)
			{
				continue;
			}
			WorldPosition worldPosition = gameEntityWithWorldPosition.WorldPosition;
			if (worldPosition.IsValid)
			{
				GameObject destinationMarker = WorldEntityMappingService.Instantiate(null, TeleportCursorDestinationMapping);
				if (destinationMarker != null)
				{
					WorldPatch worldPatch = GlobalPositionningService.GetWorldPatch(worldPosition);
					// The marker is parented to the target's world patch, then its world position
					// is set, so it follows the patch root while sitting on the target.
					destinationMarker.transform.parent = worldPatch.RootedTransform;
					destinationMarker.transform.localPosition = Vector3.zero;
					destinationMarker.transform.localRotation = Quaternion.identity;
					Vector3 position = (destinationMarker.transform.position = GlobalPositionningService.Get3DPosition(worldPosition));
					gameObjects.Add(destinationMarker);
				}
			}
		}
	}

	protected virtual void DestroyHighlights()
	{
		for (int i = 0; i < gameObjects.Count; i++)
		{
			UnityEngine.Object.Destroy(gameObjects[i]);
		}
		gameObjects.Clear();
	}

	protected override void GameChange(IGame game)
	{
		base.GameChange(game);
		if (game != null)
		{
			// Services come from the new game; a null game means the session ended, so markers and
			// all state tied to the old game are released.
			WorldEntityMappingService = GameService.Game.Services.GetService<IWorldEntityMappingService>();
			WorldPositionningService = GameService.Game.Services.GetService<IWorldPositionningService>();
			GameEntityRepositoryService = GameService.Game.Services.GetService<IGameEntityRepositoryService>();
			return;
		}
		DestroyHighlights();
		WorldEntityMappingService = null;
		WorldPositionningService = null;
		GameEntityRepositoryService = null;
		Army = null;
		base.ArmyAction = null;
	}

	protected override void OnCursorActivate(params object[] parameters)
	{
		base.OnCursorActivate(parameters);
		if (parameters != null)
		{
			object[] source = parameters;
			// The first parameter implementing IArmyActionWithTargetSelection is used; if it is
			// not also an ArmyAction, the as-cast yields null and the cursor backs out.
			base.ArmyAction = source.FirstOrDefault((object iterator) => iterator is IArmyActionWithTargetSelection) as ArmyAction;
		}
		if (base.ArmyAction == null)
		{
			Back();
			return;
		}
		// Only a teleport action that allows transfer to a hero-led group reads parameters[2] as
		// the units to move; it must be a Unit array, or units.Length throws. Their slot counts
		// are summed once here and reused by the click and highlight checks.
		if (base.ArmyAction is ArmyAction_Teleport && ((ArmyAction_Teleport)base.ArmyAction).AllowTransferToHeroLedArmy)
		{
			transferToHeroLedArmyAllowed = true;
			captionText = "%ArmyTeleportCursorCaption2";
			Unit[] units = parameters[2] as Unit[];
			UnitsToTransferGuids = new GameEntityGUID[units.Length];
			UnitsToTransferSlotCount = 0;
			for (int i = 0; i < units.Length; i++)
			{
				UnitsToTransferGuids[i] = units[i].GUID;
				UnitsToTransferSlotCount += (int)units[i].GetPropertyValue(SimulationProperties.UnitSlotCount);
			}
		}
		SourcePosition = Army.WorldPosition;
		CreateHighlights();
		// The origin object is created once and reused on later activations; OnCursorDeactivate
		// only hides its arrow.
		if (Cursor == null)
		{
			GameObject cursorObject = WorldEntityMappingService.Instantiate(null, TeleportCursorOriginMapping);
			if (cursorObject != null)
			{
				Cursor = cursorObject;
			}
		}
		if (Cursor != null)
		{
			WorldPatch worldPatch = GlobalPositionningService.GetWorldPatch(SourcePosition);
			// Unlike the markers, the origin object hangs from the patch root's parent, so it is
			// not tied to a single patch.
			Cursor.transform.parent = worldPatch.RootedTransform.parent.transform;
			Cursor.transform.localPosition = Vector3.zero;
			Cursor.transform.localRotation = Quaternion.identity;
			Vector3 sourcePosition3D = (Cursor.transform.position = GlobalPositionningService.Get3DPosition(SourcePosition));
			BattleArrowRenderer arrowRenderer = Cursor.GetComponent<BattleArrowRenderer>();
			if (arrowRenderer != null)
			{
				arrowRenderer.StartPos = sourcePosition3D;
				// The arrow takes the empire's color for both ends but keeps the prefab's own
				// alpha; it stays hidden until a target is highlighted.
				Color color = (arrowRenderer.StartColor = (arrowRenderer.EndColor = new Color(Army.Empire.Color.r, Army.Empire.Color.g, Army.Empire.Color.b, arrowRenderer.StartColor.a)));
				arrowRenderer.Hide = true;
				arrowRenderer.AutoDeactivateGameObjectAtEndOfAnimation = true;
			}
			else
			{
				Diagnostics.LogError("In prefab {0} you should have a component of type {1}", Cursor.name, "BattleArrowRenderer");
			}
		}
		else
		{
			Diagnostics.LogError("No prefab found for mapping {0}", TeleportCursorOriginMapping);
		}
	}

	protected override void OnCursorClick(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorClick(mouseButton, cursorTargets);
		switch (mouseButton)
		{
		case MouseButton.Left:
			// With no highlighted target the click is ignored unless IsAbleToBackOnLeftClick is
			// set, which the constructor turns off.
			if (!(HighlightedCursorTarget != null) || base.ArmyAction == null)
			{
				if (IsAbleToBackOnLeftClick)
				{
					Back();
				}
				break;
			}
			IPlayerControllerRepositoryService playerControllerRepositoryService = GameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
			if (playerControllerRepositoryService != null)
			{
				WorldPosition worldPosition = GlobalPositionningService.GetWorldPosition(HighlightedCursorTarget.transform.position);
				if (worldPosition.IsValid)
				{
					// The clicked marker is matched back to its entity by world position; the
					// first target on that tile wins.
					IGameEntity gameEntity = targets.FirstOrDefault((IGameEntity iterator) => ((IGameEntityWithWorldPosition)iterator).WorldPosition == worldPosition);
					if (gameEntity is City)
					{
						base.ArmyAction.Execute(Army, playerControllerRepositoryService.ActivePlayerController, out var _, null, gameEntity);
					}
					else if (gameEntity is Army)
					{
						Army army = gameEntity as Army;
						// A full target army rejects the click and leaves the cursor active; for
						// example, 3 unit slots to move plus 4 current exceeds a maximum of 6.
						if (UnitsToTransferSlotCount + army.CurrentUnitSlot > army.MaximumUnitSlot)
						{
							break;
						}
						// Army targets receive the target and the moving unit GUIDs as a
						// two-element array, while city targets are passed directly.
						object[] parameters = new object[2] { gameEntity, UnitsToTransferGuids };
						base.ArmyAction.Execute(Army, playerControllerRepositoryService.ActivePlayerController, out var _, null, parameters);
					}
				}
			}
			// Any executed action, or a click on a tile with no city or army target, closes the
			// cursor.
			Back();
			break;
		}
	}

	protected override void OnCursorDeactivate()
	{
		// Markers are destroyed, but the origin object is only hidden so the next activation can
		// reuse it.
		DestroyHighlights();
		if (Cursor != null)
		{
			BattleArrowRenderer component = Cursor.GetComponent<BattleArrowRenderer>();
			if (component != null)
			{
				component.Hide = true;
			}
		}
		base.OnCursorDeactivate();
	}

	protected override void OnHighlightChanged(Cyrotor.Unity.View.CursorTarget[] cursorTargets, List<Cyrotor.Unity.View.CursorTarget> highlightedCursorTarget)
	{
		base.OnHighlightChanged(cursorTargets, highlightedCursorTarget);
		HighlightedCursorTarget = null;
		bool hasHighlightedTarget = false;
		// Only the first highlighted target counts; the arrow is drawn from the army's tile to it
		// and the origin object turns to face it.
		for (int i = 0; i < cursorTargets.Length; i++)
		{
			if (cursorTargets[i].Highlighted)
			{
				hasHighlightedTarget = true;
				if (Cursor != null)
				{
					Vector3 startPos = GlobalPositionningService.Get3DPosition(SourcePosition);
					BattleArrowRenderer arrowRenderer = Cursor.GetComponent<BattleArrowRenderer>();
					if (arrowRenderer != null)
					{
						arrowRenderer.StartPos = startPos;
						arrowRenderer.EndPos = cursorTargets[i].transform.position;
						arrowRenderer.Hide = false;
					}
					Cursor.transform.position = startPos;
					Cursor.SetActive(true);
					Vector3 normalized = (cursorTargets[i].transform.position - Cursor.transform.position).normalized;
					Cursor.transform.forward = normalized;
				}
				HighlightedCursorTarget = cursorTargets[i];
				break;
			}
		}
		// Nothing highlighted hides the arrow and restores the default caption key for the current
		// transfer mode.
		if (!hasHighlightedTarget && Cursor != null)
		{
			BattleArrowRenderer arrowRenderer = Cursor.GetComponent<BattleArrowRenderer>();
			if (arrowRenderer != null)
			{
				arrowRenderer.Hide = true;
			}
			if (transferToHeroLedArmyAllowed)
			{
				ChangeCaption("%ArmyTeleportCursorCaption2");
			}
			else
			{
				ChangeCaption("%ArmyTeleportCursorCaption");
			}
		}
		else if (transferToHeroLedArmyAllowed && UnitsToTransferGuids.Length > 0)
		{
			WorldPosition worldPosition = GlobalPositionningService.GetWorldPosition(HighlightedCursorTarget.transform.position);
			if (worldPosition.IsValid)
			{
				IGameEntity gameEntity = targets.FirstOrDefault((IGameEntity iterator) => ((IGameEntityWithWorldPosition)iterator).WorldPosition == worldPosition);
				if (gameEntity != null && gameEntity is Army)
				{
					Army army = gameEntity as Army;
					if (UnitsToTransferSlotCount + army.CurrentUnitSlot > army.MaximumUnitSlot)
					{
						ChangeCaption("%ArmyTeleportCursorCaption3");
					}
					else
					{
						ChangeCaption("%ArmyTeleportCursorCaption2");
					}
				}
			}
		}
	}

	/// <summary>
	/// Rebuilds markers from a fresh FillTargets call; destroying first keeps old markers from
	/// piling up.
	/// </summary>
	protected virtual void ResetHightlights()
	{
		DestroyHighlights();
		CreateHighlights();
	}

	protected override void WorldViewTechniqueChange(WorldViewTechnique technique)
	{
		base.WorldViewTechniqueChange(technique);
		if (technique != null)
		{
			// The mapping service from the world view technique replaces the one taken from the
			// game, and a null technique clears it.
			WorldEntityMappingService = technique.GetService<IWorldEntityMappingService>();
		}
		else
		{
			WorldEntityMappingService = null;
		}
	}
}
