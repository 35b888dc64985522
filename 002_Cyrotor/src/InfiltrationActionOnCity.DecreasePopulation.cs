/*
 * Removes population from an infiltrated city by posting a negative CityGrowth transfer;
 * CanExecute exposes NumberOfPopulation to formulas before the inherited checks.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Path;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;
using Cyrotor;

public class InfiltrationActionOnCity_DecreasePopulation : InfiltrationActionOnCity {
  [XmlAttribute]
  public int NumberOfPopulation { get; set; }

  public override bool CanExecute(InterpreterContext context, ref List<StaticString> failureFlags, params object[] parameters) {
    if (context == null) {
      failureFlags.Add(NoCanDoWhileSystemError);
      return false;
    }

    context.Register("NumberOfPopulation", this.NumberOfPopulation);

    return base.CanExecute(context, ref failureFlags, parameters);
  }

  public override bool Execute(City infiltratedCity, PlayerController playerController, out Ticket ticket, System.EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters) {
    float population = infiltratedCity.GetPropertyValue(SimulationProperties.Population);

    // Capped so at least one population remains: with population 5 and NumberOfPopulation 8 the
    // amount is 4; with population 10 and NumberOfPopulation 3 it is 3.
    float numberOfPopulation = UnityEngine.Mathf.Min(population - 1f, this.NumberOfPopulation);
    // The population count is converted into the equivalent growth amount, which the order then
    // subtracts.
    float cityGrowthCost = PopulationConstructionCost.TransformPopulationCostToGrowth(infiltratedCity, numberOfPopulation);

    OrderTransferResourcesByInfiltration order = new OrderTransferResourcesByInfiltration(playerController.Empire.Index, DepartmentOfTheTreasury.Resources.CityGrowth, -cityGrowthCost, infiltratedCity.GUID, this.Name);
    playerController.PostOrder(order, out ticket, ticketRaisedEventHandler);
    return true;
  }
}
