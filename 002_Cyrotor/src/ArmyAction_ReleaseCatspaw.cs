/*
 * Lets an army that has HasCatspaw set drop it, by posting an OrderToggleCatspaw with false.
 * CanExecute takes no parameters. It fails, in order, when parameters are given, when the army has
 * no catspaw, or when the army is in battle, besieging, pillaging or dismantling a device. The
 * last three add their flag only if the list does not already hold it, so repeated checks against
 * one list do not duplicate it. Execute does not repeat these checks and always requests false.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Localization;
using System;
using System.Collections.Generic;
using UnityEngine;

  public class ArmyAction_ReleaseCatspaw : ArmyAction
  {
    public override bool CanExecute(Army army, ref List<StaticString> failureFlags, params object[] parameters)
    {
      if (!base.CanExecute(army, ref failureFlags, parameters))
      {
        return false;
      }
      if (parameters.Length != 0)
      {
        failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
        return false;
      }
      if (!army.HasCatspaw)
      {
        failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
        return false;
      }
      if (army.IsInEncounter)
      {
        failureFlags.Add(ArmyAction.NoCanDoWhileLockedInBattle);
        return false;
      }
      // Siege state is read from the army's simulation tags, using the descriptor name held on
      // DepartmentOfTheInterior.
      if (army.SimulationObject.Tags.Contains(DepartmentOfTheInterior.ArmyStatusBesiegerDescriptorName))
      {
        if (!failureFlags.Contains(ArmyAction.NoCanDoWhileSieging))
        {
          failureFlags.Add(ArmyAction.NoCanDoWhileSieging);
        }
        return false;
      }
      if (army.IsPillaging)
      {
        if (!failureFlags.Contains(ArmyAction.NoCanDoWhilePillaging))
        {
          failureFlags.Add(ArmyAction.NoCanDoWhilePillaging);
        }
        return false;
      }
      if (army.IsDismantlingDevice)
      {
        if (!failureFlags.Contains(ArmyAction.NoCanDoWhileDismantlingDevice))
        {
          failureFlags.Add(ArmyAction.NoCanDoWhileDismantlingDevice);
        }
        return false;
      }
      return true;
    }

    public override void Execute(Army army, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
    {
      ticket = null;
      // The false value requests removal, unlike the privateers toggle, which negates the current
      // state.
      OrderToggleCatspaw order = new OrderToggleCatspaw(army.Empire.Index, army.GUID, false);
      	Diagnostics.Assert(playerController != null);
      playerController.PostOrder(order, out ticket, ticketRaisedEventHandler);
    }
  }
