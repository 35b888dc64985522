/*
 * Posts an order to capture the hero of the infiltrated city under this action's name; beyond the
 * inherited CanExecute it makes no checks and always reports the order as posted.
 */
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor;

public class InfiltrationActionOnCity_CaptureGovernor : InfiltrationActionOnCity
{
	public override bool Execute(City infiltratedCity, PlayerController playerController, out Ticket ticket, System.EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
	{
		OrderCaptureHeroByInfiltration order = new OrderCaptureHeroByInfiltration(playerController.Empire.Index, infiltratedCity.GUID, this.Name);
		playerController.PostOrder(order, out ticket, ticketRaisedEventHandler);
		return true;
	}
}
