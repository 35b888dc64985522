/*
 * Infiltration action that needs no lookup. It copies NumberOfSpiesToReveal and Damage from its
 * XML attributes into a reveal order for the infiltrated city, and posts that order whenever a
 * player controller is given.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using System;
using System.Xml.Serialization;

public class InfiltrationActionOnEmpire_Reveal : InfiltrationActionOnEmpire
{
    public InfiltrationActionOnEmpire_Reveal()
    {
    }

    /// <summary>
    /// Both attributes stay at 0 when absent from the XML, since the constructor sets neither;
    /// Execute does not check their values.
    /// </summary>
    [XmlAttribute]
    public int NumberOfSpiesToReveal { get; set; }

    [XmlAttribute]
    public float Damage { get; set; }

    public override bool Execute(City infiltratedCity, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
    {
        ticket = null;
        if (playerController != null)
        {
            OrderRevealInfiltratedSpiesByInfiltration order =
                new OrderRevealInfiltratedSpiesByInfiltration(playerController.Empire.Index, this.Name, infiltratedCity.GUID,
                    this.NumberOfSpiesToReveal, this.Damage);

            playerController.PostOrder(order, out ticket, ticketRaisedEventHandler);
            return true;
        }
        return false;
    }
}
