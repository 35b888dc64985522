/*
 * Tracks one posted order. Construction stamps the order with the next number from a static
 * counter shared by all tickets. Raise records the response and calls the optional handler.
 */
using System;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Game;

public class Ticket
{
	private static ulong counter;

	public bool Raised { get; private set; }

	public PostOrderResponse PostOrderResponse { get; set; }

	public Cyrotor.Unity.Game.Orders.Order Order { get; set; }

	private EventHandler<TicketRaisedEventArgs> EventHandler { get; set; }

	public Ticket(Cyrotor.Unity.Game.Orders.Order order)
	{
		Order = order;
		// Pre-increment means the first ticket after a reset to 0 gets number 1.
		Order.TicketNumber = ++counter;
		PostOrderResponse = PostOrderResponse.None;
	}

	public Ticket(Cyrotor.Unity.Game.Orders.Order order, EventHandler<TicketRaisedEventArgs> eventHandler)
		: this(order)
	{
		EventHandler = eventHandler;
	}

	public static void ResetCounter(ulong value = 0uL)
	{
		counter = value;
	}

	public void Raise(PostOrderResponse response)
	{
		Raised = true;
		PostOrderResponse = response;
		if (EventHandler != null)
		{
			EventHandler(this, new TicketRaisedEventArgs(Order, response));
		}
	}
}
