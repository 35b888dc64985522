using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// A land army attacks what the player points at: an army, a city (or one of its districts), a
/// village, a fortress or a camp that is not its empire's. Its cost in action points is also what
/// a contender spends for each attack in battle. Whether the relation with the target's owner
/// allows the attack is asked by the panel that runs it (it offers to declare war); the action only
/// refuses when its empire can never declare war.
/// </summary>
public class ArmyAction_Attack : ArmyAction
{
	public static readonly StaticString ReadOnlyName = "ArmyActionAttack";

	public static readonly StaticString CanNeverDeclareWar = "ArmyActionAttackCanNeverDeclareWar";

	public ArmyAction_Attack()
	{
	}

	public override bool CanExecute(Army army, ref List<StaticString> failureFlags, params object[] parameters)
	{
		if (!base.CanExecute(army, ref failureFlags, parameters))
		{
			return false;
		}
		if (!this.IsArmyOfTheRightKind(army))
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}
		IGameEntityWithWorldPosition target = ArmyAction_Attack.GetTarget(parameters);
		if (target == null || target == army)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}
		Empire targetEmpire = ArmyAction_Attack.GetTargetEmpire(target);
		if (targetEmpire != null && targetEmpire.Index == army.Empire.Index)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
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
		DepartmentOfForeignAffairs departmentOfForeignAffairs = army.Empire.GetAgency<DepartmentOfForeignAffairs>();
		bool canAttack = army.IsPrivateers || departmentOfForeignAffairs == null || departmentOfForeignAffairs.CanAttack(target);
		if (!canAttack && targetEmpire is MajorEmpire && DepartmentOfTheInterior.CanNeverDeclareWar(army.Empire))
		{
			failureFlags.Add(ArmyAction_Attack.CanNeverDeclareWar);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Posts the attack on the first target among the parameters; a city, or a district of one, is
	/// attacked as a city.
	/// </summary>
	public override void Execute(Army army, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
	{
		ticket = null;
		if (army == null || playerController == null)
		{
			return;
		}
		IGameEntityWithWorldPosition target = ArmyAction_Attack.GetTarget(parameters);
		if (target == null)
		{
			return;
		}
		City city = (target is District) ? (target as District).City : (target as City);
		OrderAttack order = (city != null) ? new OrderAttackCity(army.Empire.Index, army.GUID, city.GUID) : new OrderAttack(army.Empire.Index, army.GUID, target.GUID);
		playerController.PostOrder(order, out ticket, ticketRaisedEventHandler);
	}

	/// <summary>
	/// The army attacks on land: a fleet never sees this action.
	/// </summary>
	protected virtual bool IsArmyOfTheRightKind(Army army)
	{
		return !army.IsNaval;
	}

	private static IGameEntityWithWorldPosition GetTarget(object[] parameters)
	{
		if (parameters == null)
		{
			return null;
		}
		for (int index = 0; index < parameters.Length; index++)
		{
			if (parameters[index] is Army || parameters[index] is District || parameters[index] is IGarrisonWithPosition)
			{
				return parameters[index] as IGameEntityWithWorldPosition;
			}
		}
		return null;
	}

	/// <summary>
	/// Whose the target is: a village's converter or a fortress's occupant before its minor empire.
	/// </summary>
	private static Empire GetTargetEmpire(IGameEntityWithWorldPosition target)
	{
		if (target is District)
		{
			return (target as District).Empire;
		}
		if (target is Village && (target as Village).Converter != null)
		{
			return (target as Village).Converter;
		}
		if (target is Fortress && (target as Fortress).Occupant != null)
		{
			return (target as Fortress).Occupant;
		}
		if (target is IGarrison)
		{
			return (target as IGarrison).Empire;
		}
		return null;
	}
}
