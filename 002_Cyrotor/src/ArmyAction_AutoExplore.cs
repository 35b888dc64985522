/*
 * Turns an army's auto-exploration on or off by posting a toggle order. The order asks for the
 * inverse of the army's current IsAutoExploring flag, and that same flag is what the action
 * reports as its toggle state.
 */
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;
using System.Collections.Generic;

public class ArmyAction_AutoExplore : ArmyAction, IArmyActionWithToggle
{
	public static readonly Cyrotor.StaticString WIPAutoExplore = "WIPAutoExplore";

	public bool IsToggled(Army army)
	{
		return army != null && army.IsAutoExploring;
	}

	public override bool CanExecute(Army army, ref List<Cyrotor.StaticString> failureFlags, params object[] parameters)
	{
		if(!base.CanExecute(army, ref failureFlags, parameters))
		{
			return false;
		}

		if(army.IsInEncounter)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileLockedInBattle);
			return false;
		}

		// Passing any parameter at all, such as a target, fails the check with the hidden flag.
		if(parameters != null && parameters.Length > 0)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}

		return true;
	}

	public override void Execute(Army army, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
	{
		ticket = null;
		if(army == null || playerController == null)
		{
			return;
		}
		// Reading the flag here means the order requests the opposite of the current state: an
		// exploring army gets false and an idle one gets true.
		bool isToggled = this.IsToggled(army);
		OrderToggleAutoExplore order = new OrderToggleAutoExplore(army.Empire.Index, army.GUID, !isToggled);
		Cyrotor.Diagnostics.Assert(playerController != null);
		// A ticket is produced only when a caller supplies a handler; otherwise the plain overload
		// is used and ticket stays null.
		if(ticketRaisedEventHandler != null)
		{
			playerController.PostOrder(order, out ticket, ticketRaisedEventHandler);
		}
		else
		{
			playerController.PostOrder(order);
		}
	}
}
