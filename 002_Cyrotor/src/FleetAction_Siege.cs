/*
 * Implements a fleet's naval siege toggle against the city of the region the fleet stands in, with
 * no target parameters. CanExecute checks the fleet, its tile, its units' siege strength, and the
 * city and district under it. Execute either posts an order that flips the siege state or, when
 * the city cannot be besieged yet, opens the war declaration panel. IsActive and IsToggled report
 * whether any fleet of the same empire already besieges the city, and Execute inverts that value.
 * The event-type arrays are built lazily on first use and kept for later calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Target selection is not necessary; the region the fleet is in
/// is attacked.
/// </summary>
public class FleetAction_Siege : ArmyAction, IArmyActionWithToggle
{
	#region Properties
	public static new readonly StaticString ReadOnlyName = new StaticString("FleetAction_Siege");
	public static readonly StaticString InsufficientCityDefensePointLossPerTurn = new StaticString("FleetActionSiegeInsufficientCityDefensePointLossPerTurn");
	public static readonly StaticString InvalidPlacementNoCity = new StaticString("FleetActionSiegeNoCity");
	public static readonly StaticString InvalidPlacementNoDistrict = new StaticString("FleetActionSiegeNoDistrict");

	/// <summary>
	/// Holds the event types that concern this action only when they are raised for the army's own
	/// empire. It is filled lazily in IsConcernedByEvent.
	/// </summary>
	private System.Type[] gameEventTypesOfConcern;
	/// <summary>
	/// Holds the event types that concern the action whatever empire raises them.
	/// </summary>
	private Type[] gameEventTypesOfConcernRegardlessOfEmpire;
	#endregion

	#region Functions
	public override bool CanExecute(Army army, ref List<StaticString> failureFlags, params object[] parameters)
	{
		if (!base.CanExecute(army, ref failureFlags, parameters))
		{
			return false;
		}

		IGameService gameService = Services.GetService<IGameService>();
		Cyrotor.Diagnostics.Assert(gameService != null);

		IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		bool isFrozenWaterTile = worldPositionningService != null && worldPositionningService.IsFrozenWaterTile(army.WorldPosition);

		if (!army.IsNaval)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}

		// Any parameter makes the action unavailable, because the siege always targets the fleet's
		// current region.
		if (parameters != null && parameters.Length > 0)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}

		if (isFrozenWaterTile)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileOnFrozenWaterTile);
			return false;
		}
		
		if (army.IsInEncounter)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileLockedInBattle);
			return false;
		}
		// Sums each unit's per-turn city defense loss. Units giving 2 and 0.5 total 2.5 and pass,
		// while a fleet whose units all give 0 fails.
		float defensePointLoss = army.Units.Sum((Unit unit) => unit.GetPropertyValue(SimulationProperties.CityDefensePointLossPerTurn));
		if (defensePointLoss <= 0f)
		{
			failureFlags.Add(InsufficientCityDefensePointLossPerTurn);
			return false;
		}

		Region region = GetRegion(army);
		if (region == null || region.City == null)
		{
			failureFlags.Add(InvalidPlacementNoCity);
			return false;
		}
		if (region.City.Empire == army.Empire)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}
		// The fleet must stand exactly on one of the city's district tiles.
		if (!region.City.Districts.Any((District match) => match.WorldPosition == army.WorldPosition))
		{
			failureFlags.Add(InvalidPlacementNoDistrict);
			return false;
		}

		DepartmentOfForeignAffairs departmentOfForeignAffairs = army.Empire.GetAgency<DepartmentOfForeignAffairs>();
		// Privateers bypass diplomacy. Being unable to attack fails only when the empire can never
		// declare war; otherwise CanExecute succeeds and Execute offers a war declaration instead.
		bool canAttack = departmentOfForeignAffairs.CanAttack(region.City) || army.IsPrivateers;
		if (!canAttack && DepartmentOfTheInterior.CanNeverDeclareWar(army.Empire))
		{
			failureFlags.Add(ArmyAction_Siege.CanNeverDeclareWar);
			return false;
		}
		return true;
	}

	public override void Execute(Army army, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
	{
		ticket = null;
		if (army == null || playerController == null)
		{
			return;
		}

		City city = null;
		// Execute also accepts parameters. The first District found selects its city, but only
		// when that district belongs to another empire; otherwise city stays null and nothing
		// happens.
		if (parameters != null && parameters.Length > 0)
		{
			District district = null;

			for (int i = 0; i < parameters.Length; i++)
			{
				if (parameters[i] is District)
				{
					district = (parameters[i] as District);
					break;
				}
			}

			if (district != null && district.Empire != army.Empire)
			{
				city = district.City;
			}
		}
		else
		{
			Region region = GetRegion(army);
			city = region.City;
		}
		
		if (city != null)
		{
			// Active means some fleet of the same empire already besieges the city. Posting
			// !isActive therefore lifts the siege in that case and starts it otherwise.
			bool isActive = IsActive(army, city.Region);
			DepartmentOfForeignAffairs departmentOfForeignAffairs = army.Empire.GetAgency<DepartmentOfForeignAffairs>();
			if (departmentOfForeignAffairs.CanBesiegeCity(city) || army.IsPrivateers)
			{
				var orderToggleSiege = new OrderToggleNavalSiege(army.Empire.Index, city.GUID, army.GUID, !isActive);
				playerController.PostOrder(orderToggleSiege, out ticket, ticketRaisedEventHandler);
			}
			else
			{
				var guiService = Services.GetService<IGuiService>();
				// Asks the player to declare war on the city's owner instead of posting an order;
				// ticket stays null.
				guiService.GetGuiPanel<WarDeclarationModalPanel>().Show(city.Empire, "ToggleNavalSiege");
			}
		}
	}

	public bool IsActive(Army army, Region region)
	{
		if (region.City != null)
		{
			// Compares by empire index, so one besieging fleet makes this true for every fleet of
			// that empire.
			return region.City.BesiegingSeafaringArmies.Any((Army candidate) => candidate.Empire.Index == army.Empire.Index);
		}
		return false;
	}

	public override bool IsConcernedByEvent(Event gameEvent, Army army)
	{
		if (army == null || army.Empire == null)
		{
			return false;
		}

		if (this.gameEventTypesOfConcern == null)
		{
			this.gameEventTypesOfConcern = new Type[]
			{
				typeof(EventDiplomaticRelationStateChange),
				typeof(EventHeroAssignment)
			};
		}

		GameEvent empireEvent = gameEvent as GameEvent;
		// Types are matched exactly through GetType, so subclasses of the listed events do not
		// count.
		if (empireEvent != null && gameEventTypesOfConcern.Contains(empireEvent.GetType()) && empireEvent.Empire == army.Empire)
		{
			return true;
		}

		if (this.gameEventTypesOfConcernRegardlessOfEmpire == null)
		{
			this.gameEventTypesOfConcernRegardlessOfEmpire = new Type[]
			{
				typeof(EventBeginTurn),
				typeof(EventFactionAssimilated),
				typeof(EventCityDestroyed),
				typeof(EventCityRazed),
				typeof(EventSeasonChange),
				typeof(EventSwapCity)
			};
		}

		// These turn, season and city-change events concern every army regardless of which empire
		// raised them.
		if (this.gameEventTypesOfConcernRegardlessOfEmpire.Contains(gameEvent.GetType()))
		{
			return true;
		}

		return base.IsConcernedByEvent(gameEvent, army);
	}

	public bool IsToggled(Army army)
	{
		if (army == null)
		{
			return false;
		}
		// Uses the region under the army's current position, so the toggle state follows wherever
		// the fleet stands.
		Region region = this.GetRegion(army);
		return this.IsActive(army, region);
	}

	/// <summary>
	/// Resolves the region at the army's position through the game's world positioning service.
	/// </summary>
	private Region GetRegion(Army army)
	{
		var gameService = Services.GetService<IGameService>();
		var worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		return worldPositionningService.GetRegion(army.WorldPosition);
	}
	#endregion
}
