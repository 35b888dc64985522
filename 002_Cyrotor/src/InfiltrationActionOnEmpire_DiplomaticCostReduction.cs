/*
 * Booster action that ignores BoosterReferences and builds booster names from the target empire's
 * index and each level from 1 up to the action's Level. It posts one order that activates every
 * booster it found on the instigator, each for Duration.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public class InfiltrationActionOnEmpire_DiplomaticCostReduction : InfiltrationActionOnEmpire_Booster
{
    public InfiltrationActionOnEmpire_DiplomaticCostReduction()
    {
    }

    public override bool Execute(City infiltratedCity, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
    {
        ticket = null;
        if (playerController != null)
        {
            IDatabase<BoosterDefinition> database = Databases.GetDatabase<BoosterDefinition>(false);
            if (database != null)
            {
                List<BoosterDefinition> list = new List<BoosterDefinition>();
                // Example: target empire index 2 with Level 3 tries the names ending in 21, 22 and
                // 23; levels with no definition are skipped, and a Level of 0 or below runs no
                // iterations.
                for (int i = 1; i <= base.Level; i++)
                {
                    BoosterDefinition boosterDefinition;
                    string format = "BoosterDiplomaticCostReductionByInfiltration{0}{1}";
                    object[] args = new object[] { infiltratedCity.Empire.Index, i };
                    // Invariant culture formats the numbers the same under every locale, so the
                    // name can match the database key.
                    string str = string.Format(global::System.Globalization.CultureInfo.InvariantCulture, format, args);
                    if (database.TryGetValue(str, out boosterDefinition))
                    {
                        list.Add(boosterDefinition);
                    }
                }
                if (list.Count > 0)
                {
                    OrderBuyoutAndActivateBoosterByInfiltration.BoosterDeclaration[] declarations = list.Select(boosterDefinition => new OrderBuyoutAndActivateBoosterByInfiltration.BoosterDeclaration(boosterDefinition.Name, this.Duration)).ToArray();
                    OrderBuyoutAndActivateBoosterByInfiltration order = new OrderBuyoutAndActivateBoosterByInfiltration(playerController.Empire.Index, this.Name, infiltratedCity.GUID, declarations);
                    // The base class Execute does not set this flag; here it is set before
                    // posting.
                    order.ActivateOnInstigator = true;
                    playerController.PostOrder(order, out ticket, ticketRaisedEventHandler);
                }
                // Returns true whenever the database exists, even if no booster matched and
                // nothing was posted, so success can leave ticket null.
                return true;
            }
        }
        return false;
    }
}
