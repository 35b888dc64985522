/*
 * Lets an army whose hero has the portable forge ability switch the forge on by posting an order
 * that enables it on the army. CanExecute requires no parameters, a hero with the ability, a
 * position outside any region whose city belongs to the army's empire, an inactive forge and
 * enough action points. Execute asks a human player to confirm in a yes/no message panel and posts
 * only on Yes, while an empire controlled by the AI posts at once.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System;
using System.Collections.Generic;

public class ArmyAction_PortableForge : ArmyAction
{
    public static readonly StaticString ReadOnlyName = "ArmyActionPortableForge";
    /// <summary>
    /// Failure flag added when the army's portable forge is already active.
    /// </summary>
    public static readonly StaticString ForgeAlreadyActive = "ArmyActionPortableForgeAlreadyActive";

    public override bool CanExecute(Army army, ref List<StaticString> failureFlags, params object[] parameters)
    {
        if (!base.CanExecute(army, ref failureFlags, parameters))
        {
            return false;
        }

        if (parameters.Length > 0)
        {
            failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
            return false;
        }

        if (army.Hero == null)
        {
            failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
            return false;
        }

        if (!(army.Hero.CheckUnitAbility(UnitAbility.ReadonlyPortableForge, -1)))
        {
            failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
            return false;
        }

        IGameService gameService = Services.GetService<IGameService>();
        if (gameService == null)
        {
            failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
            return false;
        }

        IWorldPositionningService worldPositionService = gameService.Game.Services.GetService<IWorldPositionningService>();
        Diagnostics.Assert(worldPositionService != null);
        // Only a region with a city can block the action; a region without a city, or whose city
        // belongs to another empire, allows the forge.
        Region regionAtPos = worldPositionService.GetRegion(army.WorldPosition);
        if (regionAtPos.City != null)
        {
            if (regionAtPos.City.Empire.Index == army.Empire.Index)
            {
                failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
                return false;
            }
        }

        if (army.PortableForgeActive)
        {
            failureFlags.Add(ForgeAlreadyActive);
            return false;
        }

        if (!CheckActionPointsPrerequisites(army))
        {
            failureFlags.Add(ArmyAction.NoCanDoWhileNotEnoughActionPointsLeft);
            return false;
        }

        return true;
    }

    public override void Execute(Army army, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
    {
        ticket = null;
        // For a human player the order is posted from the panel callback after Execute has
        // returned, so the caller's ticket stays null and the callback's own ticket is discarded.
        if (!(playerController.Empire as Empire).IsControlledByAI)
        {
            string description = "%ConfirmOrderOrderEnablePortableForgeOnArmy";
            MessagePanel.Instance.Show(description, "%Confirmation", MessagePanelButtons.YesNo, delegate (object sender, MessagePanelResultEventArgs e)
            {
                if (e.Result == MessagePanelResult.Yes)
                {
                    Ticket tempTicket = null;
                    this.ExecuteAction(army, playerController, out tempTicket, ticketRaisedEventHandler, parameters);
                }

            }, MessagePanelType.INFORMATIVE, new MessagePanelButton[0]);
        }
        else
        {
            this.ExecuteAction(army, playerController, out ticket, ticketRaisedEventHandler, parameters);
        }
    }

    /// <summary>
    /// Posts the enable order under the army's empire and GUID; both Execute paths end here.
    /// </summary>
    private void ExecuteAction(Army army, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
    {
        ticket = null;
        OrderEnablePortableForgeOnArmy order = new OrderEnablePortableForgeOnArmy(army.Empire.Index, army.GUID);

        Diagnostics.Assert(playerController != null);
        playerController.PostOrder(order, out ticket, ticketRaisedEventHandler);
    }
}
