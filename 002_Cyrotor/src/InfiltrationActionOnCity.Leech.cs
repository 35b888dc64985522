/*
 * Starts leeches on an infiltrated city. CanExecute adds a rule to the inherited checks: for each
 * leech the infiltrating empire already runs there, a configured description with the same leeched
 * property and validation path must not have a lower percentage. Execute posts all
 * LeechDescriptions in one order.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Path;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System.Xml.Serialization;
using Cyrotor;

public class InfiltrationActionOnCity_Leech : InfiltrationActionOnCity {
  [XmlElement(Type = typeof(OrderStartLeechByInfiltration.LeechDescription), ElementName = "LeechDescription")]
  public OrderStartLeechByInfiltration.LeechDescription[] LeechDescriptions { get; set; }

  public override bool CanExecute(InterpreterContext context, ref List<StaticString> failureFlags, params object[] parameters) {
    bool result = base.CanExecute(context, ref failureFlags, parameters);
    if (!result) {
      return false;
    }

    IGameService gameService = Services.GetService<IGameService>();
    ILeechService leechService = gameService.Game.Services.GetService<ILeechService>();
    IDatabase<LeechDefinition> leechDefinitionDatabase = Databases.GetDatabase<LeechDefinition>(false);

    // Both entries come from CreateContext; without them the check fails without adding a flag.
    City infiltratedCity = context.Get("InfiltratedCity") as City;
    if (infiltratedCity == null) {
      return false;
    }

    Empire infiltratingEmpire = context.Get("InfiltratingEmpire") as Empire;
    if (infiltratingEmpire == null) {
      return false;
    }

    foreach (Leech leech in leechService.GetLeechesOn(infiltratedCity)) {
      // Leeches of other empires do not block this action.
      if (leech.LeecherEmpire != infiltratingEmpire) {
        continue;
      }

      LeechDefinition definition;
      for (int i = 0; i < this.LeechDescriptions.Length; i++) {
        if (!leechDefinitionDatabase.TryGetValue(this.LeechDescriptions[i].LeechDefinitionName, out definition)) {
          // Descriptions whose definition is missing are skipped.
          continue;
        }

        // Validation paths are compared by their text form to match a description to an existing
        // leech.
        if (definition.LeechedPropertyName != leech.LeechDefinition.LeechedPropertyName || definition.ValidationPath.ToString() != leech.LeechDefinition.ValidationPath.ToString()) {
          continue;
        }

        // For example, an existing 20% leech blocks a new 10% one with the cannot-afford flag,
        // while a new 20% or 30% one passes.
        if (definition.LeechPercentage < leech.LeechDefinition.LeechPercentage) {
          failureFlags.Add(NoCanDoWhileCannotAffordCosts);
          return false;
        }
      }
    }

    return true;
  }

  public override bool Execute(City infiltratedCity, PlayerController playerController, out Ticket ticket, System.EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters) {
    OrderStartLeechByInfiltration order = new OrderStartLeechByInfiltration(playerController.Empire.Index, infiltratedCity.GUID, this.LeechDescriptions, this.Name);
    playerController.PostOrder(order, out ticket, ticketRaisedEventHandler);
    return true;
  }
}
