/*
 * Army action that lets a hero-led army start or stop infiltrating a foreign city. The target is
 * either the city of the first District passed as a parameter or the city in the region where the
 * army stands. CanExecute runs a chain of checks, and each failing check adds a failure flag and
 * returns false. Execute resolves the same city and posts an OrderToggleInfiltration that flips
 * the state currently reported by the empire's DepartmentOfIntelligence.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System;
using System.Collections.Generic;
using System.Linq;

public class ArmyAction_ToggleInfiltration : ArmyAction, IArmyActionWithToggle
{
	public static readonly StaticString NoCanDoWhileHeroLocked = "NoCanDoWhileHeroLocked";

	public static readonly StaticString NoCanDoWhileGarrisonInfiltrated = "NoCanDoWhileGarrisonInfiltrated";

	/// <summary>
	/// Reset to empty on every CanExecute call; FormatDescription inserts it into the localized
	/// text only when it is non-empty.
	/// </summary>
	private StaticString lastSpyCostDescription;

	/// <summary>
	/// Reads the state for the region under the army's current position, not for any district
	/// chosen elsewhere.
	/// </summary>
	public bool IsToggled(Army army)
	{
		if (army == null)
		{
			return false;
		}
		Region region = GetRegion(army);
		return IsToggledInRegion(army, region);
	}

	public override bool CanExecute(Army army, ref List<StaticString> failureFlags, params object[] parameters)
	{
		lastSpyCostDescription = string.Empty;
		if (!base.CanExecute(army, ref failureFlags, parameters))
		{
			return false;
		}
		if (army.Hero == null)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}
		if (!army.Hero.CheckUnitAbility(UnitAbility.ReadonlySpy, -1))
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}
		if (DepartmentOfEducation.IsLocked(army.Hero))
		{
			failureFlags.Add(ArmyAction_ToggleInfiltration.NoCanDoWhileHeroLocked);
			return false;
		}
		if (army.IsInEncounter)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileLockedInBattle);
			return false;
		}
		if (army.IsNaval)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}
		// When parameters are given, the first District among them decides the target and the
		// position-based checks below are skipped; a list with no District, or one owned by the
		// army's empire, fails with NoCanDoWhileHidden.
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
				if (army.IsInEncounter)
				{
					failureFlags.Add(ArmyAction.NoCanDoWhileLockedInBattle);
					return false;
				}
				// A city besieged by another empire rejects the action without adding any failure
				// flag.
				if (district.City.BesiegingEmpire != null && district.City.BesiegingEmpire != army.Empire)
				{
					return false;
				}
				if (district.City.Empire == army.Empire)
				{
					failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
					return false;
				}
				bool toggled = IsToggledInRegion(army, district.City.Region);
				// Starting an infiltration is blocked while the empire already has one under way
				// on this garrison; stopping a toggled one is still allowed.
				if (!toggled && DepartmentOfIntelligence.IsGarrisonAlreadyUnderInfiltrationProcessus(district.City.GUID, army.Empire))
				{
					failureFlags.Add(ArmyAction_ToggleInfiltration.NoCanDoWhileGarrisonInfiltrated);
					return false;
				}
				return true;
			}
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}
		// Without parameters the army must stand on a district of a city in its own region, and
		// that city must be foreign and not besieged by someone else.
		Region region = GetRegion(army);
		if (region.City == null)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}
		if (region.City.Empire == army.Empire)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}
		if (region.City.BesiegingEmpire != null && region.City.BesiegingEmpire != army.Empire)
		{
			return false;
		}
		if (!region.City.Districts.Any((District match) => match.WorldPosition == army.WorldPosition))
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}
		if (!IsToggledInRegion(army, region) && DepartmentOfIntelligence.IsGarrisonAlreadyUnderInfiltrationProcessus(region.City.GUID, army.Empire))
		{
			failureFlags.Add(ArmyAction_ToggleInfiltration.NoCanDoWhileGarrisonInfiltrated);
			return false;
		}
		return true;
	}

	public override void Execute(Army army, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
	{
		ticket = null;
		if (army == null || playerController == null || army.Hero == null)
		{
			return;
		}
		City city = null;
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
			// The last order argument is the inverse of the current state, so an active
			// infiltration is stopped and an inactive one is started.
			bool toggled = IsToggledInRegion(army, city.Region);
			OrderToggleInfiltration order = new OrderToggleInfiltration(army.Empire.Index, army.Hero.GUID, city.GUID, true, !toggled);
			playerController.PostOrder(order, out ticket, ticketRaisedEventHandler);
		}
	}

	public override bool IsConcernedByEvent(Event gameEvent, Army army)
	{
		if (army == null || army.Empire == null)
		{
			return false;
		}
		// A city swap by the army's own empire also re-evaluates this action, since it can change
		// which cities count as foreign.
		EventSwapCity eventSwapCity = gameEvent as EventSwapCity;
		if (eventSwapCity != null && eventSwapCity.Empire == army.Empire)
		{
			return true;
		}
		return base.IsConcernedByEvent(gameEvent, army);
	}

	public override string FormatDescription(string description)
	{
		description = AgeLocalizer.Instance.LocalizeString(description);
		if (!string.IsNullOrEmpty((string)lastSpyCostDescription))
		{
			description = string.Format(description, lastSpyCostDescription);
		}
		return description;
	}

	/// <summary>
	/// Fetches the world positioning service through the game's service container on every call.
	/// </summary>
	private Region GetRegion(Army army)
	{
		IGameService gameService = Services.GetService<IGameService>();
		IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		return worldPositionningService.GetRegion(army.WorldPosition);
	}

	private bool IsToggledInRegion(Army army, Region region)
	{
		DepartmentOfIntelligence departmentOfIntelligence = army.Empire.GetAgency<DepartmentOfIntelligence>();
		if (departmentOfIntelligence == null)
		{
			return false;
		}
		// Toggled means the intelligence department accepts a stop for this hero in the region's city.
		return departmentOfIntelligence.IsStopInfiltrationValid(army.Hero, region.City);
	}
}
