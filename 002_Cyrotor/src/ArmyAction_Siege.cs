/*
 * Toggles a siege of an enemy city on or off for a land army. CanExecute decides whether the army
 * may start the siege, or stop it when its own empire already besieges the city. Execute then
 * either posts an OrderToggleSiege that flips that state or, when foreign affairs does not allow
 * the siege, opens the war declaration panel against the city's owner. The city is the one of the
 * first District among the parameters; with no parameters it is the city of the region the army
 * stands in. IsToggled and IsActive read the same state: whether the army's empire is the city's
 * BesiegingEmpire.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class ArmyAction_Siege : ArmyAction, IArmyActionWithToggle
{
	public static readonly StaticString SiegeCannotStart = "ArmyActionSiegeCannotStart";

	public static readonly StaticString InvalidDiplomaticAbilities = "ArmyActionSiegeInvalidDiplomaticAbilities";

	public static readonly StaticString CanNeverDeclareWar = "ArmyActionSiegeCanNeverDeclareWar";

	/// <summary>
	/// Shows the toggle as on when the army's empire already besieges the city of the region the
	/// army stands in, whether or not that city has districts under the army.
	/// </summary>
	public bool IsToggled(Army army)
	{
		if (army == null)
		{
			return false;
		}
		Region region = GetRegion(army);
		return IsActive(army, region);
	}

	public override bool CanExecute(Army army, ref List<StaticString> failureFlags, params object[] parameters)
	{
		// The base checks run first; every later refusal adds one flag and stops at the first
		// failing rule.
		if (!base.CanExecute(army, ref failureFlags, parameters))
		{
			return false;
		}
		if (army.IsPillaging)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}
		if (army.IsDismantlingDevice)
		{
			// The flag is added only if not already present, so the list holds it once when some
			// earlier check may have put it there.
			if (!failureFlags.Contains(ArmyAction.NoCanDoWhileDismantlingDevice))
			{
				failureFlags.Add(ArmyAction.NoCanDoWhileDismantlingDevice);
			}
			return false;
		}
		if (army.IsAspirating)
		{
			if (!failureFlags.Contains(ArmyAction.NoCanDoWhileAspirating))
			{
				failureFlags.Add(ArmyAction.NoCanDoWhileAspirating);
			}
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
		DepartmentOfDefense departmentOfDefense;
		// Target path: the first District among the parameters names the city, and it must not be
		// the army's empire's.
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
				// Another empire's siege blocks this one; this refusal adds no failure flag.
				if (district.City.BesiegingEmpire != null && district.City.BesiegingEmpire != army.Empire)
				{
					return false;
				}
				if (district.City.Empire == army.Empire)
				{
					failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
					return false;
				}
				// When the siege is already active the action stops it, so no further test is
				// needed; starting one needs DepartmentOfDefense to allow it, with the influence
				// cost counted.
				if (!IsActive(army, district.City.Region))
				{
					departmentOfDefense = army.Empire.GetAgency<DepartmentOfDefense>();
					if (departmentOfDefense != null)
					{
						if (!departmentOfDefense.CanBesiegeCity(army, district.City, ignoreInfluenceCost: false, deferredTest: true))
						{
							failureFlags.Add(SiegeCannotStart);
							return false;
						}
						return true;
					}
					failureFlags.Add(ArmyAction.NoCanDoWhileSystemError);
					return false;
				}
				return true;
			}
			// Reached when no District is among the parameters, or the first one is the army's
			// empire's.
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}
		// No-target path: the city of the region under the army, which the army must stand on one
		// district tile of.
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
		// For example, an army in the region but two tiles outside every district is refused here.
		if (!region.City.Districts.Any((District match) => match.WorldPosition == army.WorldPosition))
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}
		if (!IsActive(army, region))
		{
			DepartmentOfDefense defenseAgency = army.Empire.GetAgency<DepartmentOfDefense>();
			if (defenseAgency != null)
			{
				if (defenseAgency.CanBesiegeCity(army, region.City, ignoreInfluenceCost: false, deferredTest: true))
				{
					DepartmentOfForeignAffairs departmentOfForeignAffairs = army.Empire.GetAgency<DepartmentOfForeignAffairs>();
					Cyrotor.Diagnostics.Assert(departmentOfForeignAffairs != null);
					// Privateers may besiege without the relation allowing an attack; otherwise an
					// empire that can never declare war is refused, while others are allowed and
					// settle the declaration in Execute.
					bool canAttack = departmentOfForeignAffairs.CanAttack(region.City) || army.IsPrivateers;
					if (!canAttack && DepartmentOfTheInterior.CanNeverDeclareWar(army.Empire))
					{
						failureFlags.Add(CanNeverDeclareWar);
						return false;
					}
					return true;
				}
				failureFlags.Add(SiegeCannotStart);
				return false;
			}
			failureFlags.Add(ArmyAction.NoCanDoWhileSystemError);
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
		// Parameters without a District of another empire leave city null, so nothing is posted;
		// only an empty or null parameter list falls back to the region.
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
			bool isSiegeActive = IsActive(army, city.Region);
			DepartmentOfForeignAffairs departmentOfForeignAffairs = army.Empire.GetAgency<DepartmentOfForeignAffairs>();
			if (departmentOfForeignAffairs.CanBesiegeCity(city) || army.IsPrivateers)
			{
				// The last argument asks for the opposite of the current state: true starts a
				// siege, false lifts it.
				OrderToggleSiege order = new OrderToggleSiege(army.Empire.Index, city.GUID, army.GUID, !isSiegeActive);
				playerController.PostOrder(order, out ticket, ticketRaisedEventHandler);
			}
			else
			{
				IGuiService guiService = Services.GetService<IGuiService>();
				guiService.GetGuiPanel<WarDeclarationModalPanel>().Show(city.Empire, "ToggleSiege");
			}
		}
	}

	/// <summary>
	/// Lets the action be re-evaluated on diplomatic changes, only for empires carrying the
	/// FactionTraitAffinityStrategic tag: a relation change of its own empire to a known state, a
	/// signed contract it proposes or receives, or a city swap it makes; other events go to the
	/// base.
	/// </summary>
	public override bool IsConcernedByEvent(Cyrotor.Unity.Event.Event gameEvent, Army army)
	{
		if (army == null || army.Empire == null)
		{
			return false;
		}
		if (!army.Empire.SimulationObject.Tags.Contains("FactionTraitAffinityStrategic"))
		{
			return false;
		}
		EventDiplomaticRelationStateChange eventDiplomaticRelationStateChange = gameEvent as EventDiplomaticRelationStateChange;
		if (eventDiplomaticRelationStateChange != null && eventDiplomaticRelationStateChange.Empire.Index == army.Empire.Index && eventDiplomaticRelationStateChange.DiplomaticRelationStateName != DiplomaticRelationState.Names.Unknown)
		{
			return true;
		}
		EventDiplomaticContractStateChange eventDiplomaticContractStateChange = gameEvent as EventDiplomaticContractStateChange;
		if (eventDiplomaticContractStateChange != null && eventDiplomaticContractStateChange.DiplomaticContract != null && (eventDiplomaticContractStateChange.DiplomaticContract.EmpireWhichProposes.Index == army.Empire.Index || eventDiplomaticContractStateChange.DiplomaticContract.EmpireWhichReceives.Index == army.Empire.Index) && eventDiplomaticContractStateChange.DiplomaticContract.State == DiplomaticContractState.Signed)
		{
			return true;
		}
		EventSwapCity eventSwapCity = gameEvent as EventSwapCity;
		if (eventSwapCity != null && eventSwapCity.Empire == army.Empire)
		{
			return true;
		}
		return base.IsConcernedByEvent(gameEvent, army);
	}

	private Region GetRegion(Army army)
	{
		IGameService gameService = Services.GetService<IGameService>();
		IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		return worldPositionningService.GetRegion(army.WorldPosition);
	}

	private bool IsActive(Army army, Region region)
	{
		return region.City != null && region.City.BesiegingEmpire == army.Empire;
	}
}
