/*
 * Infiltration action that activates boosters named in its XML data on an infiltrated city.
 * CanExecute adds to the base checks a lookup of every BoosterReference in the booster database,
 * failing with a system-error flag if any name is missing. Execute turns each definition it finds,
 * paired with Duration, into a declaration, and posts all of them in one buyout-and-activate order
 * through the player controller. Subclasses replace Execute to choose boosters by other rules but
 * keep this CanExecute and Duration.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

public class InfiltrationActionOnEmpire_Booster : InfiltrationActionOnEmpire, IInfiltrationActionWithBooster
{
    public InfiltrationActionOnEmpire_Booster()
    {
        // Duration stays 0 unless the XML sets the attribute.
        this.Duration = 0;
    }

    [XmlElement("BoosterReference")]
    public XmlNamedReference[] BoosterReferences { get; set; }

    [XmlAttribute]
    public int Duration { get; set; }

    public override bool CanExecute(Cyrotor.Unity.Simulation.Advanced.InterpreterContext context, ref List<StaticString> failureFlags, params object[] parameters)
    {
        if (!base.CanExecute(context, ref failureFlags, parameters))
        {
            return false;
        }

        // No references, or no booster database, passes this check; only a referenced name absent
        // from an existing database fails it.
        if (this.BoosterReferences != null)
        {
            IDatabase<BoosterDefinition> database = Databases.GetDatabase<BoosterDefinition>(false);
            if (database != null)
            {
                for (int i = 0; i < this.BoosterReferences.Length; i++)
                {
                    BoosterDefinition boosterDefinition;
                    if (!database.TryGetValue(this.BoosterReferences[i].Name, out boosterDefinition))
                    {
                        failureFlags.Add(InfiltrationAction.NoCanDoWhileSystemError);
                        return false;
                    }
                }
            }
        }

        return true;
    }

    public override bool Execute(City infiltratedCity, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
    {
        ticket = null;
        if (playerController != null)
        {
            IDatabase<BoosterDefinition> database = Databases.GetDatabase<BoosterDefinition>(false);
            if (database != null)
            {
                List<OrderBuyoutAndActivateBoosterByInfiltration.BoosterDeclaration> boosterDeclarations = new List<OrderBuyoutAndActivateBoosterByInfiltration.BoosterDeclaration>();
                // A null BoosterReferences yields an empty list; names not found are skipped here,
                // since rejecting them is CanExecute's job.
                for (int i = 0; this.BoosterReferences != null && i < this.BoosterReferences.Length; i++)
                {
                    BoosterDefinition boosterDefinition;
                    if (database.TryGetValue(this.BoosterReferences[i].Name, out boosterDefinition))
                    {
                        boosterDeclarations.Add(new OrderBuyoutAndActivateBoosterByInfiltration.BoosterDeclaration(boosterDefinition.Name, this.Duration));
                    }
                }
                // With zero declarations no order is posted, and the method returns false with
                // ticket still null.
                if (boosterDeclarations.Count > 0)
                {
                    OrderBuyoutAndActivateBoosterByInfiltration order = new OrderBuyoutAndActivateBoosterByInfiltration(playerController.Empire.Index, this.Name, infiltratedCity.GUID, boosterDeclarations.ToArray());
                    // The ticket for the posted order comes back through the out parameter,
                    // together with the caller's raised-event handler.
                    playerController.PostOrder(order, out ticket, ticketRaisedEventHandler);
                    return true;
                }
            }
        }
        return false;
    }
}
