/*
 * Implements moving units from a fleet into a pirate fortress that the army's empire occupies.
 * CanExecute collects candidate fortress points into the inherited PointsOfInterest list, counts
 * the units that would move along with their slot total and lowest movement, and accepts only if
 * the first candidate has room. Execute repeats the unit tally, picks the first parameter whose
 * fortress passes CanTransferTo, and TransferTo posts an OrderTransferUnits to that fortress. The
 * parameter count selects the mode: one parameter moves every non-hero unit, two move the given
 * unit or units. FillTargets lists nearby fortress points whose fortress this empire occupies.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Simulation;

[ArmyActionWorldCursor(typeof(ArmyActionTargetSelectionWorldCursor))]
public class FleetAction_TransferToFortress : FleetAction_BaseFortress, IArmyActionWithTargetSelection, IArmyActionWithUnitSelection
{
	#region Properties
	public static new readonly StaticString ReadOnlyName = new StaticString("FleetActionTransferToFortress");
	#endregion

	#region Function
	public override bool CanExecute(Army army, ref List<StaticString> failureFlags, params object[] parameters)
	{
		// The list is cleared before the base check, so a failed call never leaves candidates from
		// an earlier call.
		PointsOfInterest.Clear();
		if (!base.CanExecute(army, ref failureFlags, parameters))
		{
			return false;
		}

		if (army.HasCatspaw)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}

		// armyAvailableSlots counts units, not slots, while transferringSlot sums their slot
		// sizes. minMovement stays at float.MaxValue when no unit lowers it, which passes the
		// zero-movement check below.
		int armyAvailableSlots = 0;
		int transferringSlot = 0;
		float minMovement = float.MaxValue;

		if (parameters.Length < 1)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}

		for (int i = 0; i < parameters.Length; i++)
		{
			// A bare point of interest is accepted only if it is an own-empire citadel or
			// facility. Fortresses and list entries are accepted on ownership alone.
			if (parameters[i] is PointOfInterest && ((parameters[i] as PointOfInterest).Type == Fortress.Citadel || (parameters[i] as PointOfInterest).Type == Fortress.Facility) && (parameters[i] as PointOfInterest).Empire.Index == army.Empire.Index)
			{
				PointsOfInterest.Add(parameters[i] as PointOfInterest);
			}
			else if (parameters[i] is Fortress && (parameters[i] as Fortress).Empire.Index == army.Empire.Index)
			{
				PointsOfInterest.Add((parameters[i] as Fortress).PointOfInterest);
			}
			else if (parameters[i] is List<IGameEntity>)
			{
				List<IGameEntity> entityList = parameters[i] as List<IGameEntity>;
				for (int entityIndex = 0; entityIndex < entityList.Count; entityIndex++)
				{
					var poi = entityList[entityIndex] as PointOfInterest;
					if (poi != null && poi.Empire.Index == army.Empire.Index)
					{
						PointsOfInterest.Add(poi);
					}
				}
			}
		}

		// One parameter means the target alone, so every unit in the army is counted except heroes
		// and units without a simulation object.
		if (parameters.Length == 1) // Transfer all
		{
			foreach (Unit unit in army.Units)
			{
				if (unit.SimulationObject == null)
				{
					continue;
				}

				if (unit.IsHero())
				{
					continue;
				}

				transferringSlot += (int)unit.GetPropertyValue(SimulationProperties.UnitSlotCount);
				armyAvailableSlots++;
				float movement = unit.GetPropertyValue(SimulationProperties.Movement);
				if (movement < minMovement)
				{
					minMovement = movement;
				}
			}
		}
		else if (parameters.Length == 2) // Transfer to
		{
			// Two parameters mean a target plus a unit selection. A single Unit must carry the
			// seafaring tag and must not be a hero, or the whole check fails. Units in a
			// collection are skipped if they are heroes or lack a simulation object, and only this
			// collection path lowers minMovement. With three or more parameters no unit is
			// counted, so the check fails below.
			for (int i = 0; i < parameters.Length; i++)
			{
				if (parameters[i] is Unit)
				{
					Unit unit = parameters[i] as Unit;

					if (!unit.SimulationObject.Tags.Contains(DownloadableContent16.SeafaringUnit))
					{
						failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
						return false;
					}
					if (unit.IsHero())
					{
						failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
						return false;
					}

					transferringSlot += (int)unit.GetPropertyValue(SimulationProperties.UnitSlotCount);
					armyAvailableSlots++;
				}
				else if (parameters[i] is IEnumerable<Unit>)
				{
					foreach (Unit unit in parameters[i] as IEnumerable<Unit>)
					{
						if (unit.SimulationObject == null)
						{
							continue;
						}

						if (unit.IsHero())
						{
							continue;
						}

						transferringSlot += (int)unit.GetPropertyValue(SimulationProperties.UnitSlotCount);
						armyAvailableSlots++;
						float movement = unit.GetPropertyValue(SimulationProperties.Movement);
						if (movement < minMovement)
						{
							minMovement = movement;
						}
					}
				}
			}
		}

		if (PointsOfInterest.Count <= 0)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}

		if (armyAvailableSlots == 0)
		{
			failureFlags.Add(ArmyAction_TransferUnits.NoUnitSelectedForTransfer);
			return false;
		}

		IGameService gameService = Services.GetService<IGameService>();
		IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();

		bool atLeastOneNeighbourgFortressWithNotEnoughSlotsLeft = false;
		// Only an exact zero fails. For units with movement 4 and 0, minMovement is 0 and the
		// transfer is refused.
		if (minMovement == 0f)
		{
			failureFlags.Add(ArmyAction_TransferUnits.NotEnoughMovementToTransfer);
			return false;
		}
		// Only the first collected point is tested. Moving 3 slots into a fortress holding 5 of 8
		// gives 8, which fits; if it holds 6, the total is 9, which sets the not-enough-slots
		// flag.
		if (PointsOfInterest.Count > 0 && CanTransferTo(army, PointsOfInterest[0].WorldPosition, ref atLeastOneNeighbourgFortressWithNotEnoughSlotsLeft, worldPositionningService, transferringSlot))
		{
			return true;
		}

		// The slot flag is reported only when the tested fortress is this empire's and full. Any
		// other failure uses the generic flag.
		if (atLeastOneNeighbourgFortressWithNotEnoughSlotsLeft)
		{
			failureFlags.Add(ArmyAction_TransferUnits.NotEnoughSlotsInNeighbouringGarrisonForTransfer);
		}
		else
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
		}
		return false;
	}

	public override void Execute(Army army, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
	{
		ticket = null;

		List<GameEntityGUID> unitsGuid = new List<GameEntityGUID>();

		int transferingSlot = 0;
		WorldPosition destinationWorldPosition = WorldPosition.Invalid;

		IGameService gameService = Services.GetService<IGameService>();
		IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();

		// Mirrors the mode choice in CanExecute, except that any count other than one takes the
		// selection path.
		if (parameters.Length == 1) // Transfer all
		{
			// Heroes are skipped as in CanExecute; units without a simulation object are not
			// filtered out here.
			foreach (Unit unit in army.Units)
			{
				if (unit.IsHero())
				{
					continue;
				}

				transferingSlot += (int)unit.GetPropertyValue(SimulationProperties.UnitSlotCount);
				unitsGuid.Add(unit.GUID);
			}
		}
		else
		{
			// Selected units are taken as given here; the seafaring and hero checks exist only in
			// CanExecute.
			for (int i = 0; i < parameters.Length; i++)
			{
				if (parameters[i] is Unit)
				{
					Unit unit = parameters[i] as Unit;
					transferingSlot += (int)unit.GetPropertyValue(SimulationProperties.UnitSlotCount);
					unitsGuid.Add(unit.GUID);
				}
				else if (parameters[i] is IEnumerable<Unit>)
				{
					foreach (Unit unit in parameters[i] as IEnumerable<Unit>)
					{
						transferingSlot += (int)unit.GetPropertyValue(SimulationProperties.UnitSlotCount);
						unitsGuid.Add(unit.GUID);
					}
				}
			}
		}
		// Scans the parameters in order and keeps the first destination that passes CanTransferTo;
		// once one is set, later parameters are skipped. These points are not filtered by type or
		// ownership here, but CanTransferTo requires the fortress to be occupied by the army's
		// empire.
		for (int i = 0; i < parameters.Length; i++)
		{
			bool atLeastOneNeighbourgFortressWithNotEnoughSlotsLeft = false;
			if (destinationWorldPosition == WorldPosition.Invalid)
			{
				if (parameters[i] is PointOfInterest && CanTransferTo(army, (parameters[i] as PointOfInterest).WorldPosition, ref atLeastOneNeighbourgFortressWithNotEnoughSlotsLeft, worldPositionningService, transferingSlot))
				{
					destinationWorldPosition = (parameters[i] as PointOfInterest).WorldPosition;
				}
				else if (parameters[i] is Fortress && CanTransferTo(army, (parameters[i] as Fortress).WorldPosition, ref atLeastOneNeighbourgFortressWithNotEnoughSlotsLeft, worldPositionningService, transferingSlot))
				{
					destinationWorldPosition = (parameters[i] as Fortress).WorldPosition;
				}
				else if (parameters[i] is List<IGameEntity>)
				{
					List<IGameEntity> entityList = parameters[i] as List<IGameEntity>;
					for (int entityIndex = 0; entityIndex < entityList.Count; entityIndex++)
					{
						if (CanTransferTo(army, (entityList[entityIndex] as PointOfInterest).WorldPosition, ref atLeastOneNeighbourgFortressWithNotEnoughSlotsLeft, worldPositionningService, transferingSlot))
						{
							destinationWorldPosition = (entityList[entityIndex] as PointOfInterest).WorldPosition;
							break;
						}
					}
				}
			}
		}

		// If no destination fits, nothing is posted and ticket stays null.
		if (destinationWorldPosition != WorldPosition.Invalid && TransferTo(army, destinationWorldPosition, unitsGuid, worldPositionningService, playerController, out ticket, ticketRaisedEventHandler))
		{
			return;
		}
	}

	public override bool IsConcernedByEvent(Event gameEvent, Army army)
	{
		if (army == null || army.Empire == null)
		{
			return false;
		}
		var swapCityEvent = gameEvent as EventSwapCity;
		// A city swap by the army's own empire concerns this action. Other events fall back to the
		// base rules.
		if (swapCityEvent != null && swapCityEvent.Empire.Index == army.Empire.Index)
		{
			return true;
		}
		return base.IsConcernedByEvent(gameEvent, army);
	}

	public void FillTargets(Army army, List<IGameEntity> targets, ref List<StaticString> failureFlags)
	{
		if (targets == null)
			targets = new List<IGameEntity>();
		IGameService gameService = Services.GetService<IGameService>();

		if (gameService == null)
		{
			return;
		}

		IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		Cyrotor.Diagnostics.Assert(worldPositionningService != null);
		// Relies on ListNearbyFortresses to fill PointsOfInterest. It then adds only points that
		// have an owner and whose fortress is occupied by this army's empire, compared by empire
		// index, and leaves the list itself unchanged.
		ListNearbyFortresses(army);
		for (int index = this.PointsOfInterest.Count - 1; index >= 0; index--)
		{
			PointOfInterest poi = this.PointsOfInterest[index];
			if (poi.Empire != null)
			{
				Region region = worldPositionningService.GetRegion(poi.WorldPosition);
				if (region != null && region.NavalEmpire != null)
				{
					Fortress fortress = region.NavalEmpire.GetAgency<PirateCouncil>().GetFortressAt(poi.WorldPosition);
					if (fortress != null && fortress.IsOccupied && fortress.Occupant.Index == army.Empire.Index)
					{
						targets.Add(poi);
					}
				}
			}
		}
	}
	#endregion

	#region Private Functions
	/// <summary>
	/// Returns true only when the fortress at worldPosition is occupied by the army's empire,
	/// compared by reference, and current plus incoming slots stay within MaximumUnitSlot. The flag
	/// is only ever set and never reset, so callers start it at false and it records whether an own
	/// fortress was too full.
	/// </summary>
	private bool CanTransferTo(Army army, WorldPosition worldPosition, ref bool atLeastOneNeighbourgFortressWithNotEnoughSlotsLeft, IWorldPositionningService worldPositionningService, int transferringUnitSlot)
	{
		Region region = worldPositionningService.GetRegion(worldPosition);
		Fortress toFortress;
		if (region != null && region.NavalEmpire != null)
		{
			PirateCouncil pirateCouncil = region.NavalEmpire.GetAgency<PirateCouncil>();
			if (pirateCouncil != null)
			{
				toFortress = pirateCouncil.GetFortressAt(worldPosition);
				if (toFortress != null && toFortress.Occupant == army.Empire)
				{
					if (transferringUnitSlot + toFortress.CurrentUnitSlot <= toFortress.MaximumUnitSlot)
					{
						return true;
					}
					atLeastOneNeighbourgFortressWithNotEnoughSlotsLeft = true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Resolves the fortress GUID at worldPosition through the region's pirate council. A zero GUID
	/// means no fortress was found, so no order is posted and false is returned; otherwise the
	/// listed unit GUIDs are ordered from the army into that fortress.
	/// </summary>
	private bool TransferTo(Army army, WorldPosition worldPosition, List<GameEntityGUID> units, IWorldPositionningService worldPositionningService, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler)
	{
		Region region = worldPositionningService.GetRegion(worldPosition);
		GameEntityGUID destinationGUID = GameEntityGUID.Zero;
		ticket = null;
		PirateCouncil pirateCouncil = region.NavalEmpire.GetAgency<PirateCouncil>();
		if (pirateCouncil != null)
		{
			Fortress fortressAt = pirateCouncil.GetFortressAt(worldPosition);
			if (fortressAt != null)
			{
				destinationGUID = fortressAt.GUID;
			}
		}
		if (destinationGUID != GameEntityGUID.Zero)
		{
			OrderTransferUnits order = new OrderTransferUnits(army.Empire.Index, army.GUID, destinationGUID, units.ToArray(), false);
			playerController.PostOrder(order, out ticket, ticketRaisedEventHandler);
			return true;
		}
		return false;
	}
	#endregion
}
