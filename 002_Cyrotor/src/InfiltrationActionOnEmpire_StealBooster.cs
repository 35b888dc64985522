/*
 * Infiltration action whose booster is chosen at execution time and not taken from data. Execute
 * takes the first BoosterDefinition found among its parameters and posts one buyout-and-activate
 * order for it, lasting Duration and flagged to activate on the instigator.
 */
using Cyrotor;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Linq;
using System.Xml.Serialization;

public class InfiltrationActionOnEmpire_StealBooster : InfiltrationActionOnEmpire
{
    public InfiltrationActionOnEmpire_StealBooster()
    {
        base.GUIPrefabAssetPath = "GUI/DownloadableContent11/InfiltrationActionOnEmpire_StealBooster";
        // Duration stays 0 unless the XML sets the attribute.
        this.Duration = 0;
    }

    [XmlElement("BoosterReference")]
    public XmlNamedReference[] BoosterReferences { get; set; }

    [XmlAttribute]
    public int Duration { get; set; }

    public override bool Execute(City infiltratedCity, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
    {
        ticket = null;
        if (parameters != null && parameters.Length != 0)
        {
            // FirstOrDefault skips arguments of other types, so the definition may sit at any
            // position; if none is found the result is null and the method returns false.
            BoosterDefinition boosterDefinition = (BoosterDefinition)parameters.FirstOrDefault(parameter => parameter is BoosterDefinition);
            if (boosterDefinition != null && playerController != null)
            {
                OrderBuyoutAndActivateBoosterByInfiltration order = new OrderBuyoutAndActivateBoosterByInfiltration(playerController.Empire.Index, this.Name, infiltratedCity.GUID, new OrderBuyoutAndActivateBoosterByInfiltration.BoosterDeclaration[] { new OrderBuyoutAndActivateBoosterByInfiltration.BoosterDeclaration(boosterDefinition.Name, this.Duration) });
                // Set so the order is applied with the instigator flag, as in the vision and
                // cost-reduction actions.
                order.ActivateOnInstigator = true;
                playerController.PostOrder(order, out ticket, ticketRaisedEventHandler);
                return true;
            }
        }
        return false;
    }
}
