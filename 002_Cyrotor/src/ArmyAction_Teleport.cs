using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Teleports a land army into one of its empire's cities that no one besieges (onto a free tile
/// of the city) or, when AllowTransferToHeroLedArmy is set, sends the selected units into another
/// hero-led army of the empire. The targets are picked with the teleport cursor; the action then
/// waits its cooldown.
/// </summary>
[ArmyActionWorldCursor(typeof(ArmyActionTeleportWorldCursor))]
public class ArmyAction_Teleport : ArmyActionWithCooldown, IArmyActionWithTargetSelection, IArmyActionWithMovementEffect
{
	public ArmyAction_Teleport()
	{
	}

	[XmlElement]
	public bool AllowTransferToHeroLedArmy { get; set; }

	[XmlElement]
	public bool ZeroMovement { get; set; }

	/// <summary>
	/// Needs a land army out of battle, its cooldown over, its action points, and at least one
	/// target among the parameters (a city or army, or a list of them as FillTargets gives).
	/// </summary>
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
		bool hasTarget = false;
		for (int index = 0; index < parameters.Length && !hasTarget; index++)
		{
			if (parameters[index] is City || parameters[index] is Army)
			{
				hasTarget = true;
			}
			else if (parameters[index] is List<IGameEntity>)
			{
				hasTarget = (parameters[index] as List<IGameEntity>).Exists((IGameEntity target) => target is City || target is Army);
			}
		}
		if (!hasTarget)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}
		if (!this.CheckCooldownPrerequisites(army))
		{
			failureFlags.Add(ArmyActionWithCooldown.NoCanDoWhileCooldownInProgress);
			return false;
		}
		if (army.IsInEncounter)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileLockedInBattle);
			return false;
		}
		if (!this.CheckActionPointsPrerequisites(army))
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileNotEnoughActionPointsLeft);
			return false;
		}
		return true;
	}

	/// <summary>
	/// A city: the army is teleported onto its first city tile that holds no army. An army with
	/// the units' GUIDs: those units are sent into it.
	/// </summary>
	public override void Execute(Army army, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
	{
		ticket = null;
		if (army == null || playerController == null || parameters == null || parameters.Length == 0)
		{
			return;
		}
		if (parameters[0] is City)
		{
			WorldPosition destination = this.GetFreeCityTile(parameters[0] as City);
			if (!destination.IsValid)
			{
				return;
			}
			OrderTeleportArmy orderTeleportArmy = new OrderTeleportArmy(army.Empire.Index, army.GUID, destination);
			orderTeleportArmy.ArmyActionName = this.Name;
			orderTeleportArmy.NumberOfActionPointsToSpend = this.GetCostInActionPoints();
			orderTeleportArmy.ArmyActionCooldownDuration = this.ComputeCooldownDuration(army);
			playerController.PostOrder(orderTeleportArmy, out ticket, ticketRaisedEventHandler);
		}
		else if (parameters[0] is Army && this.AllowTransferToHeroLedArmy && parameters.Length > 1 && parameters[1] is GameEntityGUID[])
		{
			OrderTransferUnits orderTransferUnits = new OrderTransferUnits(army.Empire.Index, army.GUID, (parameters[0] as Army).GUID, parameters[1] as GameEntityGUID[], true);
			playerController.PostOrder(orderTransferUnits, out ticket, ticketRaisedEventHandler);
		}
	}

	/// <summary>
	/// The empire's cities that no one besieges, other than the one the army stands in, and, when
	/// transfers are allowed, the empire's other land armies led by a hero.
	/// </summary>
	public void FillTargets(Army army, List<IGameEntity> targets, ref List<StaticString> failureFlags)
	{
		if (army == null || army.Empire == null || targets == null)
		{
			return;
		}
		DepartmentOfTheInterior departmentOfTheInterior = army.Empire.GetAgency<DepartmentOfTheInterior>();
		if (departmentOfTheInterior != null)
		{
			for (int index = 0; index < departmentOfTheInterior.Cities.Count; index++)
			{
				City city = departmentOfTheInterior.Cities[index];
				if (city.BesiegingEmpire == null && !this.IsInCity(army, city))
				{
					targets.Add(city);
				}
			}
		}
		if (this.AllowTransferToHeroLedArmy)
		{
			DepartmentOfDefense departmentOfDefense = army.Empire.GetAgency<DepartmentOfDefense>();
			if (departmentOfDefense != null)
			{
				for (int index = 0; index < departmentOfDefense.Armies.Count; index++)
				{
					Army other = departmentOfDefense.Armies[index];
					if (other != army && other.Hero != null && !other.IsNaval && !other.IsSolitary && !other.IsInEncounter)
					{
						targets.Add(other);
					}
				}
			}
		}
	}

	private bool IsInCity(Army army, City city)
	{
		for (int index = 0; index < city.Districts.Count; index++)
		{
			if (city.Districts[index].WorldPosition == army.WorldPosition)
			{
				return true;
			}
		}
		return false;
	}

	private WorldPosition GetFreeCityTile(City city)
	{
		IGameService gameService = Services.GetService<IGameService>();
		IWorldPositionningService worldPositionningService = (gameService == null || gameService.Game == null) ? null : gameService.Game.Services.GetService<IWorldPositionningService>();
		if (worldPositionningService == null)
		{
			return WorldPosition.Invalid;
		}
		for (int index = 0; index < city.Districts.Count; index++)
		{
			District district = city.Districts[index];
			if (District.IsACityTile(district) && worldPositionningService.GetArmyAtPosition(district.WorldPosition) == null)
			{
				return district.WorldPosition;
			}
		}
		return WorldPosition.Invalid;
	}
}
