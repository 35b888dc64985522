/*
 * Decides whether an army may found a city on its current tile and, if so, posts a colonize order
 * through the player controller. CanExecute runs its checks in a fixed order and returns false at
 * the first one that fails, after adding one flag that explains why. Execute builds the order from
 * the empire index, the army GUID and this action's name.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using UnityEngine;

[ArmyActionColonizationWorldPlacementCursor]
public class ArmyAction_Colonization : ArmyAction
{
	/// <summary>
	/// Flag used when the region cannot be colonized even though this empire could still build on
	/// the tile.
	/// </summary>
	public static readonly StaticString RegionAlreadyColonized = "ArmyActionRegionAlreadyColonized";

	public static readonly StaticString TerrainNotConstructible = "ArmyActionTerrainNotConstructible";

	/// <summary>
	/// Flag used when an empire tagged AffinityCultists already owns a city.
	/// </summary>
	public static readonly StaticString NoCanDoWhileCultist = "ArmyActionCultistAlreadyOneCity";

	public ArmyAction_Colonization()
	{
	}

	public override bool CanExecute(Army army, ref List<StaticString> failureFlags, params object[] parameters)
	{
		if (!base.CanExecute(army, ref failureFlags, parameters))
		{
			return false;
		}
		if (army.IsNaval)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}
		// Colonization takes no parameters, so supplying any makes the action unavailable.
		if (parameters != null && parameters.Length > 0)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}
		// Empires tagged AffinityCultists are limited to one city: once their interior agency
		// lists any city, colonizing is refused.
		if (army.Empire.SimulationObject.Tags.Contains("AffinityCultists"))
		{
			DepartmentOfTheInterior agency = army.Empire.GetAgency<DepartmentOfTheInterior>();
			if (agency != null && agency.Cities.Count > 0)
			{
				failureFlags.Add(ArmyAction_Colonization.NoCanDoWhileCultist);
				return false;
			}
		}
		// At least one unit must have the colonize ability, and the loop stops at the first match.
		// An army with no units fails here.
		bool hasColonizer = false;
		foreach (Unit unit in army.Units)
		{
			if (!unit.CheckUnitAbility(UnitAbility.ReadonlyColonize, -1))
			{
				continue;
			}
			hasColonizer = true;
			break;
		}
		if (!hasColonizer)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}
		DepartmentOfTheInterior departmentOfTheInterior = army.Empire.GetAgency<DepartmentOfTheInterior>();
		if (departmentOfTheInterior == null)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileSystemError);
			return false;
		}
		if (!departmentOfTheInterior.CanColonizeRegion(army.WorldPosition, this, true))
		{
			// Separates the two failure reasons: if the tile is still constructible, the region is
			// the obstacle; otherwise the terrain is.
			if (departmentOfTheInterior.CanConstructAtWorldPosition(army.WorldPosition, army.Empire.Index))
			{
				failureFlags.Add(ArmyAction_Colonization.RegionAlreadyColonized);
			}
			else
			{
				failureFlags.Add(ArmyAction_Colonization.TerrainNotConstructible);
			}
			return false;
		}
		// This check comes after the region checks, so an army in an encounter on an unusable tile
		// reports the region or terrain flag instead.
		if (army.IsInEncounter)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileLockedInBattle);
			return false;
		}
		return true;
	}

	public override void Execute(Army army, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
	{
		ticket = null;
		OrderColonize orderColonize = new OrderColonize(army.Empire.Index, army.GUID, this.Name);
		Diagnostics.Assert(playerController != null);
		playerController.PostOrder(orderColonize, out ticket, ticketRaisedEventHandler);
	}
}
