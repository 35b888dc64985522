/*
 * A booster-based city action that also exposes InstantDamagePercent to formulas and posts an
 * order to damage the city's fortification, passing the action itself to the order.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Path;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;
using Cyrotor;

public class InfiltrationActionOnCity_DamageFortification : InfiltrationActionOnCity_Booster, IInfiltrationActionWithBooster
{
	[XmlAttribute]
	public float InstantDamagePercent { get;set; }

	public override bool CanExecute(Cyrotor.Unity.Simulation.Advanced.InterpreterContext context, ref List<StaticString> failureFlags, params object[] parameters)
	{
		if (context == null)
		{
			failureFlags.Add(NoCanDoWhileSystemError);
			return false;
		}

		// Registered before the base checks so prerequisite and cost formulas can read it; a null
		// context is rejected first because Register needs it.
		context.Register("InstantDamagePercent", this.InstantDamagePercent);

		bool result = base.CanExecute(context, ref failureFlags, parameters);
		return result;
	}
	public override bool Execute(City infiltratedCity, PlayerController playerController, out Ticket ticket, System.EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
	{
		OrderDamageFortificationByInfiltration order = new OrderDamageFortificationByInfiltration(playerController.Empire.Index, infiltratedCity.GUID, this);
		playerController.PostOrder(order, out ticket, ticketRaisedEventHandler);
		return true;
	}
}
