/*
 * Booster action tied to the target empire. It builds one booster name from the target's index and
 * checks that the booster exists. It then posts an order that activates that booster on the
 * instigator for Duration, without reading BoosterReferences.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Globalization;

public class InfiltrationActionOnEmpire_StealVision : InfiltrationActionOnEmpire_Booster
{
    public InfiltrationActionOnEmpire_StealVision()
    {
    }

    public override bool Execute(City infiltratedCity, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
    {
        ticket = null;
        if (playerController != null)
        {
            // Example: target empire index 4 gives BoosterStealVisionByInfiltration4; invariant
            // culture keeps the digits the same under every locale.
            string text = string.Format(CultureInfo.InvariantCulture, "BoosterStealVisionByInfiltration{0}", new object[]
            {
                infiltratedCity.Empire.Index
            });

            BoosterDefinition boosterDefinition;
            IDatabase<BoosterDefinition> database = Databases.GetDatabase<BoosterDefinition>(false);
            // A missing database or definition fails the action without posting; the lookup only
            // confirms the name, and the order carries the built string itself.
            if (database != null && database.TryGetValue(text, out boosterDefinition))
            {
                OrderBuyoutAndActivateBoosterByInfiltration order = new OrderBuyoutAndActivateBoosterByInfiltration(playerController.Empire.Index, this.Name, infiltratedCity.GUID, new OrderBuyoutAndActivateBoosterByInfiltration.BoosterDeclaration[] { new OrderBuyoutAndActivateBoosterByInfiltration.BoosterDeclaration(text, this.Duration) })
                {
                    ActivateOnInstigator = true
                };
                playerController.PostOrder(order, out ticket, ticketRaisedEventHandler);
                return true;
            }
        }
        return false;
    }
}
