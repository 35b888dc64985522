/*
 * A world cursor for choosing where units selected from a garrison go, driven by the right mouse
 * button. ChangeSelection stores the selection, sums the slots it needs and feeds the slowest
 * movement values into a pathfinding context. It also caches the adjacent armies of the same
 * empire by tile. Right-button press and drag show a placement cursor aimed at a destination
 * marker while the hovered tile allows a transfer. Release posts one of three orders: a merge into
 * an adjacent army, a new army on an adjacent empty tile, or a split that moves toward a farther
 * tile. Subclasses supply Garrison and GarrisonPosition, the game and view hooks fill the
 * services, and the order callbacks select the resulting army.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Framework;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Framework.Context;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Simulation.Analyzers;
using Cyrotor.Unity.View;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class GarrisonWorldCursor : WorldCursor
{
	/// <summary>
	/// Rebuilds all state derived from the selection, which IsTransferable and OnCursorUp read
	/// without recomputing; selectedUnits must not be null, since its Length is read before any
	/// check on it.
	/// </summary>
	public void ChangeSelection(Unit[] selectedUnits)
	{
		if (this.Garrison == null)
		{
			return;
		}
		// An empty selection on a garrison whose single unit is its hero becomes a selection of
		// that hero, so a lone hero can still be moved.
		if (selectedUnits.Length == 0 && this.Garrison.UnitsCount == 1 && this.Garrison.Hero != null)
		{
			selectedUnits = new Unit[]
			{
				this.Garrison.Hero
			};
		}
		this.SelectedUnits = selectedUnits;
		// GUIDs are kept in selection order; this array is what every transfer order carries.
		this.TransferedUnitGuids = new GameEntityGUID[selectedUnits.Length];
		this.NewUnitSlotCount = 0;
		// Each minimum starts at float.MaxValue so the first unit always replaces it, and the
		// group moves at the pace of its slowest member; e.g. movement ratios 1.0 and 0.5 give
		// 0.5.
		float minMovementRatio = float.MaxValue;
		float minMaximumMovement = float.MaxValue;
		float minMaximumMovementOnLand = float.MaxValue;
		float minMaximumMovementOnWater = float.MaxValue;
		for (int i = 0; i < selectedUnits.Length; i++)
		{
			this.TransferedUnitGuids[i] = selectedUnits[i].GUID;
			// Each unit's slot size is cast to int before it is added, and the total is what a
			// receiving garrison must have free.
			this.NewUnitSlotCount += (int)selectedUnits[i].GetPropertyValue(SimulationProperties.UnitSlotCount);
			float propertyValue = selectedUnits[i].GetPropertyValue(SimulationProperties.MovementRatio);
			if (propertyValue < minMovementRatio)
			{
				minMovementRatio = propertyValue;
			}
			propertyValue = selectedUnits[i].GetPropertyValue(SimulationProperties.MaximumMovement);
			if (propertyValue < minMaximumMovement)
			{
				minMaximumMovement = propertyValue;
			}
			propertyValue = selectedUnits[i].GetPropertyValue(SimulationProperties.MaximumMovementOnLand);
			if (propertyValue < minMaximumMovementOnLand)
			{
				minMaximumMovementOnLand = propertyValue;
			}
			propertyValue = selectedUnits[i].GetPropertyValue(SimulationProperties.MaximumMovementOnWater);
			if (propertyValue < minMaximumMovementOnWater)
			{
				minMaximumMovementOnWater = propertyValue;
			}
		}
		if (this.SelectedUnits != null && this.SelectedUnits.Length > 0)
		{
			// A selection of as many units as the standard units plus one, with a hero present,
			// uses the garrison's own context; e.g. 3 standard units and a hero means 4 selected
			// units.
			if (selectedUnits.Length == this.Garrison.StandardUnits.Count + 1 && this.Garrison.Hero != null && this.Garrison is IPathfindingContextProvider)
			{
				this.pathfindingContext = ((IPathfindingContextProvider)this.Garrison).GenerateContext();
			}
			else
			{
				// Any other selection gets a context built for just those units, keyed by the
				// garrison's GUID and empire.
				this.pathfindingContext = new PathfindingContext(this.Garrison.GUID, this.Garrison.Empire, this.SelectedUnits);
			}
			bool isPrivateers = this.Garrison is Army && (this.Garrison as Army).IsPrivateers;
			bool isCamouflaged = this.Garrison is Army && (this.Garrison as Army).IsCamouflaged;
			// The group minimums replace the context's movement values, so the checks reflect the
			// slowest selected unit.
			this.pathfindingContext.RefreshProperties(minMovementRatio, minMaximumMovement, isPrivateers, isCamouflaged, minMaximumMovementOnLand, minMaximumMovementOnWater);
			this.UpdateGarrisonByWorldPosition();
		}
		else
		{
			// With nothing selected the destination marker is hidden, and only a garrison that can
			// provide a context keeps one; a null context makes IsTransferable return false.
			if (this.transferTarget != null)
			{
				this.transferTarget.SetActive(false);
			}
			if (this.Garrison is IPathfindingContextProvider)
			{
				this.pathfindingContext = ((IPathfindingContextProvider)this.Garrison).GenerateContext();
			}
			else
			{
				this.pathfindingContext = null;
			}
		}
		this.OnGarrisonPositionChanged();
	}

	/// <summary>
	/// Caches the game services when a game is set and clears them when it is removed;
	/// IsTransferable and UpdateGarrisonByWorldPosition dereference them directly.
	/// </summary>
	protected override void GameChange(IGame game)
	{
		base.GameChange(game);
		if (game != null)
		{
			this.WorldPositionningService = GameService.Game.Services.GetService<IWorldPositionningService>();
			this.GameEntityRepositoryService = GameService.Game.Services.GetService<IGameEntityRepositoryService>();
			this.PathfindingService = GameService.Game.Services.GetService<IPathfindingService>();
			return;
		}
		this.WorldPositionningService = null;
		this.GameEntityRepositoryService = null;
		this.PathfindingService = null;
	}

	/// <summary>
	/// Deactivation drops the selection, so the cursor has none until ChangeSelection is called
	/// again.
	/// </summary>
	protected override void OnCursorActivate(bool activate, params object[] parameters)
	{
		base.OnCursorActivate(activate, parameters);
		if (activate)
		{
			return;
		}
		this.SelectedUnits = null;
	}

	/// <summary>
	/// Work is done only when the hovered tile differs from lastPosition; a transferable tile moves
	/// the marker there and turns the placement cursor toward it, and any other tile hides both.
	/// </summary>
	protected override void OnCursorDown(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorDown(mouseButton, cursorTargets);
		switch (mouseButton)
		{
		case MouseButton.Right:
		{
			WorldPosition highlightedWorldPosition = WorldCursor.HighlightedWorldPosition;
			if (highlightedWorldPosition != this.lastPosition)
			{
				if (this.IsTransferable(highlightedWorldPosition))
				{
					this.GenerateTransferTarget(highlightedWorldPosition);
					if (this.Cursor != null)
					{
						this.Cursor.SetActive(true);
						// The placement cursor sits on the garrison tile, so setting its forward
						// axis to the normalized offset to the marker makes it point at the
						// destination.
						Vector3 forward = this.transferTarget.transform.position - this.Cursor.transform.position;
						forward.Normalize();
						this.Cursor.transform.forward = forward;
					}
				}
				else
				{
					if (this.Cursor != null)
					{
						this.Cursor.SetActive(false);
					}
					if (this.transferTarget != null)
					{
						this.transferTarget.SetActive(false);
					}
				}
				this.lastPosition = highlightedWorldPosition;
				return;
			}
			break;
		}
		default:
			return;
		}
	}

	/// <summary>
	/// Repeats the press logic for each new tile while the right button is held, so the preview
	/// follows the mouse.
	/// </summary>
	protected override void OnCursorDrag(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorDrag(mouseButton, cursorTargets);
		switch (mouseButton)
		{
		case MouseButton.Right:
		{
			WorldPosition highlightedWorldPosition = WorldCursor.HighlightedWorldPosition;
			if (highlightedWorldPosition != this.lastPosition)
			{
				if (this.IsTransferable(highlightedWorldPosition))
				{
					this.GenerateTransferTarget(highlightedWorldPosition);
					if (this.Cursor != null)
					{
						Vector3 forward = this.transferTarget.transform.position - this.Cursor.transform.position;
						forward.Normalize();
						this.Cursor.transform.forward = forward;
						this.Cursor.SetActive(true);
					}
				}
				else
				{
					if (this.Cursor != null)
					{
						this.Cursor.SetActive(false);
					}
					if (this.transferTarget != null)
					{
						this.transferTarget.SetActive(false);
					}
				}
				this.lastPosition = highlightedWorldPosition;
				return;
			}
			break;
		}
		default:
			return;
		}
	}

	/// <summary>
	/// Commits the action for the hovered tile; an empty selection returns at once, while a null
	/// selection still reaches the switch.
	/// </summary>
	protected override void OnCursorUp(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorUp(mouseButton, cursorTargets);
		if (this.SelectedUnits != null && this.SelectedUnits.Length == 0)
		{
			return;
		}
		switch (mouseButton)
		{
		case MouseButton.Right:
		{
			WorldPosition highlightedWorldPosition = WorldCursor.HighlightedWorldPosition;
			// An adjacent tile holding an army of the same empire is a merge target.
			if (this.garrisonByWorldPosition.ContainsKey(highlightedWorldPosition))
			{
				IGarrison garrison = this.garrisonByWorldPosition[highlightedWorldPosition];
				if (this.IsTransferable(highlightedWorldPosition))
				{
					// Posts the merge; OrderTransfer_TicketRaised selects the destination once the
					// order is processed.
					OrderTransferUnits order = new OrderTransferUnits(this.Garrison.Empire.Index, this.Garrison.GUID, garrison.GUID, this.TransferedUnitGuids, false);
					Ticket ticket;
					this.Garrison.Empire.PlayerControllers.Client.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OrderTransfer_TicketRaised));
				}
				else
				{
					// Free slots are clamped at zero; e.g. maximum 6 and current 4 give 2, so a
					// selection needing 3 slots shows a warning with 2 when the target is an army.
					int freeSlotCount = Mathf.Max(garrison.MaximumUnitSlot - garrison.CurrentUnitSlot, 0);
					// A catspaw army on either side takes priority over the slot warning; when
					// neither warning applies, nothing is posted.
					if ((this.Garrison is Army && (this.Garrison as Army).HasCatspaw) || (garrison is Army && (garrison as Army).HasCatspaw))
					{
						QuickWarningPanel.Show("%UnitsTransferImpossibleWithCatsPawArmy");
					}
					else if (this.NewUnitSlotCount > freeSlotCount && garrison is Army)
					{
						string warningText = string.Format(AgeLocalizer.Instance.LocalizeString("%UnitsTransferNotEnoughSlotsInTargetArmy"), freeSlotCount);
						QuickWarningPanel.Show(warningText);
					}
				}
			}
			else if (this.IsTransferable(highlightedWorldPosition))
			{
				// An adjacent empty tile that passes IsTransferable gets a new army formed there
				// from the selected units.
				OrderTransferGarrisonToNewArmy newArmyOrder = new OrderTransferGarrisonToNewArmy(this.Garrison.Empire.Index, this.Garrison.GUID, this.TransferedUnitGuids, highlightedWorldPosition, StaticString.Empty, false);
				Ticket ticket;
				this.Garrison.Empire.PlayerControllers.Client.PostOrder(newArmyOrder, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OrderTransferGarrisonToNewArmy_TicketRaised));
			}
			else if (highlightedWorldPosition != this.GarrisonPosition)
			{
				// A split needs fewer selected units than the standard units, or a city as the
				// source.
				if (this.SelectedUnits != null && (this.SelectedUnits.Length < this.Garrison.StandardUnits.Count || this.Garrison is City))
				{
					if (this.IsSplitPathValid(highlightedWorldPosition))
					{
						if (this.Garrison is Army && (this.Garrison as Army).HasCatspaw)
						{
							QuickWarningPanel.Show("%UnitsTransferImpossibleWithCatsPawArmy");
						}
						else if (this.SelectedUnits.Any((Unit unit) => unit.GetPropertyValue(SimulationProperties.Movement) <= 0f))
						{
							QuickWarningPanel.Show("%ArmyActionNotEnoughMovementToTransferDescription");
						}
						else
						{
							DepartmentOfForeignAffairs departmentOfForeignAffairs = this.Garrison.Empire.GetAgency<DepartmentOfForeignAffairs>();
							IWorldPositionningService worldPositionningService = GameService.Game.Services.GetService<IWorldPositionningService>();
							// Only targets more than one tile away are split. The new army spawns
							// on a free tile next to the garrison that the empire may move onto,
							// choosing the one nearest the target, and is sent toward the target.
							// E.g. candidates at distances 4 and 2 pick the one at 2. With no
							// candidates, nothing is posted and no warning is shown.
							if (departmentOfForeignAffairs != null && worldPositionningService != null && worldPositionningService.GetDistance(this.GarrisonPosition, highlightedWorldPosition) > 1)
							{
								WorldPosition[] availablePositionsForArmyCreation = DepartmentOfDefense.GetAvailablePositionsForArmyCreation(this.GarrisonPosition).ToArray();
								availablePositionsForArmyCreation = (from pos in availablePositionsForArmyCreation
								where departmentOfForeignAffairs.CanMoveOn(pos, false, false)
								select pos).OrderBy((WorldPosition position) => worldPositionningService.GetDistance(position, highlightedWorldPosition)).ToArray<WorldPosition>();
								if (availablePositionsForArmyCreation.Length > 0)
								{
									OrderTransferGarrisonToNewArmy splitArmyOrder = new OrderTransferGarrisonToNewArmy(this.Garrison.Empire.Index, this.Garrison.GUID, this.TransferedUnitGuids, availablePositionsForArmyCreation[0], highlightedWorldPosition, StaticString.Empty, false);
									Ticket ticket;
									this.Garrison.Empire.PlayerControllers.Client.PostOrder(splitArmyOrder, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OrderTransferGarrisonToNewArmy_TicketRaised));
								}
							}
						}
					}
					else
					{
						QuickWarningPanel.Show("%UnitsTransferCannotReachDestination");
					}
				}
			}
			// Whatever the outcome, the preview is hidden and lastPosition is reset to Invalid, so
			// the next press evaluates even the same tile.
			if (this.Cursor != null)
			{
				this.Cursor.SetActive(false);
			}
			if (this.transferTarget != null)
			{
				this.transferTarget.SetActive(false);
			}
			this.lastPosition = WorldPosition.Invalid;
			return;
		}
		default:
			return;
		}
	}

	/// <summary>
	/// Creates the placement cursor on first use and keeps it; a null result from Instantiate
	/// leaves Cursor null, and creation is tried again on the next call.
	/// </summary>
	protected void OnGarrisonPositionChanged()
	{
		if (this.Cursor == null)
		{
			GameObject cursorGameObject = this.WorldEntityMappingService.Instantiate(null, "TransferUnitsPlacementCursor", null);
			if (cursorGameObject != null)
			{
				this.Cursor = cursorGameObject;
			}
		}
		if (this.Cursor != null)
		{
			if (this.Garrison != null)
			{
				WorldPatch worldPatch = GlobalPositionningService.GetWorldPatch(this.GarrisonPosition);
				// Parenting to the world patch and zeroing the local transform before setting the
				// world position places the cursor at the garrison tile's 3D point under that
				// patch.
				this.Cursor.transform.parent = worldPatch.RootedTransform;
				this.Cursor.transform.localPosition = Vector3.zero;
				this.Cursor.transform.localRotation = Quaternion.identity;
				Vector3 position = GlobalPositionningService.Get3DPosition(this.GarrisonPosition);
				this.Cursor.transform.position = position;
			}
			// The cursor stays hidden until a right-button press finds a transferable tile.
			this.Cursor.SetActive(false);
		}
		// With units selected, the neighbour cache is rebuilt for the garrison's current tile.
		if (this.SelectedUnits != null && this.SelectedUnits.Length > 0)
		{
			this.UpdateGarrisonByWorldPosition();
		}
	}

	/// <summary>
	/// Picks up the services used to instantiate markers and to map order results back to
	/// GameObjects; both become null when the technique is removed.
	/// </summary>
	protected override void WorldViewTechniqueChange(WorldViewTechnique technique)
	{
		base.WorldViewTechniqueChange(technique);
		if (technique != null)
		{
			this.WorldEntityMappingService = technique.GetService<IWorldEntityMappingService>();
			this.WorldEntityFactoryService = technique.GetService<IWorldEntityFactoryService>();
			return;
		}
		this.WorldEntityMappingService = null;
		this.WorldEntityFactoryService = null;
	}

	/// <summary>
	/// Decides whether the selection can move onto the tile now, either by merging or as a new
	/// army. It needs a context with a positive movement ratio, a selection, and an army garrison
	/// whose empire has a simulation object, so cities never pass.
	/// </summary>
	protected bool IsTransferable(WorldPosition neighbourg)
	{
		if (this.pathfindingContext == null || this.pathfindingContext.CurrentMovementRatio <= 0f)
		{
			return false;
		}
		if (this.SelectedUnits == null)
		{
			Diagnostics.LogError("GarrisonWorldCursor : SelectedUnits is null.");
			return false;
		}
		if (this.Garrison == null)
		{
			Diagnostics.LogError("GarrisonWorldCursor : Garrison is null.");
			return false;
		}
		if (!(this.Garrison is Army) || (this.Garrison as Army).Empire == null || (this.Garrison as Army).Empire.SimulationObject == null)
		{
			return false;
		}
		if (this.Garrison is Army && (this.Garrison as Army).HasCatspaw)
		{
			return false;
		}
		bool result = false;
		// The tile must be exactly one step away, passable, reachable from the garrison tile in
		// one transition, and stoppable when armies are ignored, so an occupying army of the same
		// empire can still be a merge target.
		bool isNeighbour = this.WorldPositionningService.GetDistance(this.GarrisonPosition, neighbourg) == 1;
		bool isTilePassable = this.PathfindingService.IsTilePassable(neighbourg, this.pathfindingContext, PathfindingFlags.None, null);
		bool isTransitionPassable = this.PathfindingService.IsTransitionPassable(this.GarrisonPosition, neighbourg, this.pathfindingContext, PathfindingFlags.None, null);
		bool isTileStopable = this.PathfindingService.IsTileStopable(neighbourg, this.pathfindingContext, PathfindingFlags.IgnoreArmies, null);
		if (isNeighbour && isTilePassable && isTransitionPassable && isTileStopable)
		{
			if (this.garrisonByWorldPosition.ContainsKey(neighbourg))
			{
				IGarrison garrison = this.garrisonByWorldPosition[neighbourg];
				if (garrison is Army && (garrison as Army).HasCatspaw)
				{
					return false;
				}
				// A merge fits when the slots needed plus the target's current slots are at most
				// its maximum; e.g. need 2, current 4 and maximum 6 gives true, while need 3 gives
				// false.
				result = (this.NewUnitSlotCount + garrison.CurrentUnitSlot <= garrison.MaximumUnitSlot);
			}
			else if (this.SelectedUnits.Length > 0 && this.SelectedUnits.Length < this.Garrison.StandardUnits.Count)
			{
				// An empty tile needs a partial selection, and it must be stoppable with armies
				// counted.
				result = this.PathfindingService.IsTileStopable(neighbourg, this.pathfindingContext, PathfindingFlags.None, null);
			}
		}
		return result;
	}

	/// <summary>
	/// Reuses one destination marker, creating it on first use; if creation fails, it returns with
	/// transferTarget still null.
	/// </summary>
	private void GenerateTransferTarget(WorldPosition worldPosition)
	{
		if (this.transferTarget == null)
		{
			GameObject transferTargetGameObject = this.WorldEntityMappingService.Instantiate(null, "TransferUnitsPlacementCursor.Destination", null);
			if (transferTargetGameObject == null)
			{
				return;
			}
			this.transferTarget = transferTargetGameObject;
		}
		WorldPatch worldPatch = GlobalPositionningService.GetWorldPatch(worldPosition);
		Vector3 position = GlobalPositionningService.Get3DPosition(worldPosition);
		this.transferTarget.transform.parent = worldPatch.RootedTransform;
		this.transferTarget.transform.localPosition = Vector3.zero;
		this.transferTarget.transform.localRotation = Quaternion.identity;
		this.transferTarget.transform.position = position;
		this.transferTarget.SetActive(true);
	}

	/// <summary>
	/// Rejects Invalid tiles and tiles holding an army of the same empire. A tile that cannot be
	/// stopped on or entered is accepted if one transition reaches it with most restrictions
	/// ignored. Any other tile needs a path that ignores armies, or that same relaxed transition.
	/// </summary>
	protected bool IsSplitPathValid(WorldPosition targetPosition)
	{
		if (targetPosition == WorldPosition.Invalid)
		{
			return false;
		}
		IWorldPositionningService worldPositionningService = GameService.Game.Services.GetService<IWorldPositionningService>();
		if (worldPositionningService != null)
		{
			Army army = worldPositionningService.GetArmyAtPosition(targetPosition);
			if (army != null && army.Empire.Index == this.Garrison.Empire.Index)
			{
				return false;
			}
		}
		if (!this.PathfindingService.IsTileStopable(targetPosition, this.pathfindingContext, PathfindingFlags.None, null) || !this.PathfindingService.IsTilePassable(targetPosition, this.pathfindingContext, PathfindingFlags.None, null))
		{
			if (this.PathfindingService.IsTransitionPassable(this.GarrisonPosition, targetPosition, this.pathfindingContext, PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreOtherEmpireDistrict | PathfindingFlags.IgnoreDiplomacy | PathfindingFlags.IgnorePOI | PathfindingFlags.IgnoreSieges, null))
			{
				return true;
			}
		}
		// The path search ignores armies, so units standing along the way do not reject the split;
		// a null result means no path was found.
		PathfindingResult pathfindingResult = this.PathfindingService.FindPath(this.pathfindingContext, this.GarrisonPosition, targetPosition, PathfindingManager.RequestMode.Default, null, PathfindingFlags.IgnoreArmies, null);
		return pathfindingResult != null || this.PathfindingService.IsTransitionPassable(this.GarrisonPosition, targetPosition, this.pathfindingContext, PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreOtherEmpireDistrict | PathfindingFlags.IgnoreDiplomacy | PathfindingFlags.IgnorePOI | PathfindingFlags.IgnoreSieges, null);
	}

	/// <summary>
	/// After the server processes the merge, the destination's GameObject is found by GUID and
	/// selected; results other than Processed are ignored.
	/// </summary>
	private void OrderTransfer_TicketRaised(object sender, TicketRaisedEventArgs e)
	{
		if (e.Result == PostOrderResponse.Processed)
		{
			OrderTransferUnits orderTransferUnits = e.Order as OrderTransferUnits;
			GameObject destinationGameObject;
			if (this.WorldEntityFactoryService.TryGetValue(orderTransferUnits.DestinationGuid, out destinationGameObject))
			{
				CursorTarget cursorTarget = destinationGameObject.GetComponent<CursorTarget>();
				if (cursorTarget != null)
				{
					CursorTargetService.Select(cursorTarget);
				}
			}
		}
	}

	/// <summary>
	/// Works like the merge callback, but for the newly created army, which is highlighted as well
	/// as selected.
	/// </summary>
	private void OrderTransferGarrisonToNewArmy_TicketRaised(object sender, TicketRaisedEventArgs e)
	{
		if (e.Result == PostOrderResponse.Processed)
		{
			OrderTransferGarrisonToNewArmy orderTransferGarrisonToNewArmy = e.Order as OrderTransferGarrisonToNewArmy;
			GameObject armyGameObject;
			if (this.WorldEntityFactoryService.TryGetValue(orderTransferGarrisonToNewArmy.ArmyGuid, out armyGameObject))
			{
				CursorTarget cursorTarget = armyGameObject.GetComponent<CursorTarget>();
				if (cursorTarget != null)
				{
					CursorTargetService.Highlight(cursorTarget);
					CursorTargetService.Select(cursorTarget);
				}
			}
		}
	}

	/// <summary>
	/// Checks the six orientations 0 to 5 around GarrisonPosition and keeps only tiles holding an
	/// army of the garrison's own empire.
	/// </summary>
	private void UpdateGarrisonByWorldPosition()
	{
		this.garrisonByWorldPosition.Clear();
		for (int i = 0; i < 6; i++)
		{
			WorldPosition neighbourTile = this.WorldPositionningService.GetNeighbourTile(this.GarrisonPosition, (WorldOrientation)i, 1);
			Army armyAtPosition = this.WorldPositionningService.GetArmyAtPosition(neighbourTile);
			if (armyAtPosition != null && armyAtPosition.Empire == this.Garrison.Empire)
			{
				this.garrisonByWorldPosition.Add(neighbourTile, armyAtPosition);
			}
		}
	}

	/// <summary>
	/// Supplied by the subclass; when it is null, ChangeSelection does nothing.
	/// </summary>
	public abstract IGarrison Garrison { get; }

	[Ancillary]
	protected IGameEntityRepositoryService GameEntityRepositoryService { get; private set; }

	[Ancillary]
	protected IPathfindingService PathfindingService { get; private set; }

	protected PathfindingContext PathfindingContext
	{
		get
		{
			return this.pathfindingContext;
		}
	}

	[Ancillary]
	protected IWorldEntityMappingService WorldEntityMappingService { get; private set; }

	[Ancillary]
	protected IWorldPositionningService WorldPositionningService { get; private set; }

	[Ancillary]
	protected IWorldEntityFactoryService WorldEntityFactoryService { get; private set; }

	/// <summary>
	/// Filled by ChangeSelection in selection order and sent with every transfer order.
	/// </summary>
	private GameEntityGUID[] TransferedUnitGuids { get; set; }

	private GameObject Cursor { get; set; }

	/// <summary>
	/// Total UnitSlotCount of the selection, compared against a target's free slots.
	/// </summary>
	private int NewUnitSlotCount { get; set; }

	/// <summary>
	/// Tile the garrison occupies, supplied by the subclass; every adjacency and distance check
	/// measures from it.
	/// </summary>
	protected abstract WorldPosition GarrisonPosition { get; }

	protected GarrisonWorldCursor()
	{
	}

	/// <summary>
	/// Null when nothing can move, in which case IsTransferable returns false.
	/// </summary>
	private PathfindingContext pathfindingContext;

	/// <summary>
	/// Destination marker created on first use, reused across moves and hidden on release.
	/// </summary>
	private GameObject transferTarget;

	/// <summary>
	/// Last hovered tile handled by press or drag; reset to WorldPosition.Invalid on release.
	/// </summary>
	private WorldPosition lastPosition;

	/// <summary>
	/// Adjacent armies of the same empire keyed by tile, filled by UpdateGarrisonByWorldPosition
	/// and read by IsTransferable and OnCursorUp.
	/// </summary>
	protected Dictionary<WorldPosition, IGarrison> garrisonByWorldPosition = new Dictionary<WorldPosition, IGarrison>();

	public Unit[] SelectedUnits { get; private set; }
}
