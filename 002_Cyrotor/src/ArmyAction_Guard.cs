/*
 * Toggles an army's guard state. CanExecute allows the action for an army that passes the base
 * checks, gets no parameters and is not in battle. Execute posts an order that requests the
 * opposite of the army's current IsGuarding value.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor;

public class ArmyAction_Guard : ArmyAction, IArmyActionWithToggle
{
    public static readonly StaticString WIPGuard = "WIPGuard";

    /// <summary>
    /// Reports the toggle as on while the army is guarding; a null army reads as off.
    /// </summary>
    public bool IsToggled(Army army)
    {
        if (army == null)
        {
            return false;
        }
        return army.IsGuarding;
    }

    public override bool CanExecute(Army army, ref List<StaticString> failureFlags, params object[] parameters)
    {
        if (!base.CanExecute(army, ref failureFlags, parameters))
        {
            return false;
        }

        if (parameters != null && parameters.Length > 0)
        {
            failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
            return false;
        }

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

        if (army == null || playerController == null)
        {
            return;
        }

        // Example: a guarding army produces an order with false, which ends the guard.
        bool isGuarding = IsToggled(army);
        OrderToggleGuard orderToggleGuard = new OrderToggleGuard(army.Empire.Index, army.GUID, !isGuarding);

        Diagnostics.Assert(playerController != null);
        // Without a handler the order is posted with no ticket, so ticket stays null.
        if (ticketRaisedEventHandler != null)
        {
            playerController.PostOrder(orderToggleGuard, out ticket, ticketRaisedEventHandler);
        } else {
            playerController.PostOrder(orderToggleGuard);
        }
    }
}
