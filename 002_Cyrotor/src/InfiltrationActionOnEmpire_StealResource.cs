using System;
using System.Xml.Serialization;
using Cyrotor;
using UnityEngine;

/// <summary>
/// Takes an amount of one resource from the empire that owns the infiltrated city: the order
/// carries the amount taken (never more than the empire holds), which the result notification
/// shows as the loss.
/// </summary>
public class InfiltrationActionOnEmpire_StealResource : InfiltrationActionOnEmpire
{
	public InfiltrationActionOnEmpire_StealResource()
	{
	}

	[XmlAttribute]
	public string ResourceName { get; set; }

	[XmlAttribute]
	public float Amount { get; set; }

	public override bool Execute(City infiltratedCity, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
	{
		ticket = null;
		if (playerController == null || infiltratedCity == null || string.IsNullOrEmpty(this.ResourceName))
		{
			return false;
		}
		float amount = this.Amount;
		Empire robbedEmpire = infiltratedCity.Empire;
		if (robbedEmpire != null)
		{
			DepartmentOfTheTreasury agency = robbedEmpire.GetAgency<DepartmentOfTheTreasury>();
			float stock;
			if (agency != null && agency.TryGetResourceStockValue(robbedEmpire.SimulationObject, this.ResourceName, out stock, true))
			{
				amount = Mathf.Min(amount, Mathf.Max(0f, stock));
			}
		}
		OrderTransferResourcesByInfiltration order = new OrderTransferResourcesByInfiltration(playerController.Empire.Index, this.ResourceName, amount, infiltratedCity.GUID, this.Name);
		playerController.PostOrder(order, out ticket, ticketRaisedEventHandler);
		return true;
	}
}
