/*
 * Works like the plain steal-vision action but with its own booster family. The booster name comes
 * from the target empire's index, is checked against the database, and is posted in an
 * instigator-activated order lasting Duration.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using System;
using System.Globalization;

public class InfiltrationActionOnEmpire_StealVisionOverArmies : InfiltrationActionOnEmpire_Booster
{
    public InfiltrationActionOnEmpire_StealVisionOverArmies()
    {
    }

    public override bool Execute(City infiltratedCity, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
    {
        ticket = null;
        if (playerController != null)
        {
            // Example: target empire index 0 gives BoosterStealVisionOverArmiesByInfiltration0,
            // formatted with invariant culture so the key does not vary by locale.
            string text = string.Format(CultureInfo.InvariantCulture, "BoosterStealVisionOverArmiesByInfiltration{0}", new object[]
            {
                infiltratedCity.Empire.Index
            });

            BoosterDefinition boosterDefinition;
            IDatabase<BoosterDefinition> database = Databases.GetDatabase<BoosterDefinition>(false);
            // If there is no database or no definition for that name, nothing is posted and false
            // is returned.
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
