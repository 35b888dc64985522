/*
 * Read-only payload passed to a ticket's handler when the ticket is raised, carrying the order and
 * its response.
 */
using System;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Game;

public class TicketRaisedEventArgs : EventArgs
{
	public Cyrotor.Unity.Game.Orders.Order Order { get; private set; }

	public PostOrderResponse Result { get; private set; }

	public TicketRaisedEventArgs(Cyrotor.Unity.Game.Orders.Order order, PostOrderResponse result)
	{
		Order = order;
		Result = result;
	}
}
