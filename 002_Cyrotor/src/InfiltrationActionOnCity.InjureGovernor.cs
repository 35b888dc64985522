/*
 * Posts an order to injure the governor hero of the infiltrated city; if the city no longer has
 * one, it logs a warning and fails with a null ticket.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

public class InfiltrationActionOnCity_InjureGovernor : InfiltrationActionOnCity
{
	public override bool Execute(City infiltratedCity, PlayerController playerController, out Ticket ticket, System.EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
	{
		if (infiltratedCity.Hero == null)
		{
			Diagnostics.LogWarning("Infiltrated city doesn't have a Governor anymore; can't proceed with injury.");
			ticket = null;
			return false;
		}
		OrderInjureHeroByInfiltration order = new OrderInjureHeroByInfiltration(playerController.Empire.Index, infiltratedCity.Hero.GUID, infiltratedCity.GUID, this.Name);
		playerController.PostOrder(order, out ticket, ticketRaisedEventHandler);
		return true;
	}
}
