/*
 * Client-side player controller that sends orders to the game server through an IGameInterface.
 * Orders go out only when a player ID is set, and one overload also obtains a ticket for tracing
 * the order.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;
using System;

public class PlayerController : Cyrotor.Unity.Game.PlayerController
{
    public IGameInterface GameInterface
    {
        get;
        private set;
    }

    public PlayerController(IGameInterface gameInterface)
    {
        if (gameInterface == null)
        {
            throw new ArgumentNullException("gameInterface", "The game interface argument must not be null.");
        }
        this.GameInterface = gameInterface;
    }

    /// <summary>
    /// True only when the current state is a GameClientState that allows sending orders.
    /// </summary>
    public bool CanSendOrders()
    {
        GameClientState gameClientState = this.GameInterface.CurrentState as GameClientState;
        return gameClientState != null && gameClientState.CanSendOrder;
    }

    public void PostOrder(Cyrotor.Unity.Game.Orders.Order order)
    {
        if (!string.IsNullOrEmpty(base.PlayerID))
        {
            Message message = new GameClientPostOrderMessage(order);
            this.GameInterface.SendMessageToServer(ref message);
        }
    }

    /// <summary>
    /// The ticket stays null when no player ID is set. Otherwise Trace runs before the message is
    /// sent, so the ticket and optional handler are in place first.
    /// </summary>
    public void PostOrder(Cyrotor.Unity.Game.Orders.Order order, out Ticket ticket, EventHandler<TicketRaisedEventArgs> eventHandler = null)
    {
        ticket = null;
        if (!string.IsNullOrEmpty(base.PlayerID))
        {
            Message message = new GameClientPostOrderMessage(order);
            this.GameInterface.Trace(order, out ticket, eventHandler);
            this.GameInterface.SendMessageToServer(ref message);
        }
    }
}
