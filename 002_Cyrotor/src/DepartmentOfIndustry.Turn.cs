using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;

/// <summary>
/// The department of industry's turn: at the turn's end each city's production goes to the
/// constructions of its queue, in order; a construction whose costs are met completes, leaves the
/// queue, and the departments listening for its kind of element are told.
/// </summary>
public partial class DepartmentOfIndustry
{
	private readonly Dictionary<Type, EventHandler<ConstructionChangeEventArgs>> constructionChangeEventHandlers = new Dictionary<Type, EventHandler<ConstructionChangeEventArgs>>();

	/// <summary>
	/// Calls the handler on each change of a construction whose element is a T.
	/// </summary>
	public void AddConstructionChangeEventHandler<T>(EventHandler<ConstructionChangeEventArgs> handler) where T : ConstructibleElement
	{
		EventHandler<ConstructionChangeEventArgs> handlers;
		this.constructionChangeEventHandlers.TryGetValue(typeof(T), out handlers);
		this.constructionChangeEventHandlers[typeof(T)] = handlers + handler;
	}

	private IEnumerator GameClientState_Turn_End_ComputeConstructionProgress(string context, string name)
	{
		DepartmentOfTheInterior departmentOfTheInterior = base.Empire.GetAgency<DepartmentOfTheInterior>();
		for (int index = 0; departmentOfTheInterior != null && index < departmentOfTheInterior.Cities.Count; index++)
		{
			this.ComputeConstructionProgress(departmentOfTheInterior.Cities[index]);
		}
		yield break;
	}

	/// <summary>
	/// What the city holds of each resource and earns of it this turn (its net production for the
	/// production) goes to the constructions in the queue's order, each taking what its costs,
	/// multipliers applied, still lack; what is left stays in the city's stock. Constructions whose
	/// prerequisites fail, or that wait for a place, get nothing. A construction bought out, or
	/// whose costs are met, completes once the city pays its costs due on completion.
	/// </summary>
	private void ComputeConstructionProgress(City city)
	{
		ConstructionQueue constructionQueue = this.GetConstructionQueue(city);
		DepartmentOfTheTreasury departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		if (constructionQueue == null || departmentOfTheTreasury == null)
		{
			return;
		}
		Dictionary<StaticString, float> availableResources = new Dictionary<StaticString, float>();
		foreach (Construction construction in constructionQueue.PendingConstructions.ToArray())
		{
			ConstructibleElement constructibleElement = construction.ConstructibleElement;
			if (!DepartmentOfTheTreasury.CheckConstructiblePrerequisites(city, constructibleElement, ConstructionFlags.Prerequisite) || (construction.WorldPosition == WorldPosition.Invalid && (constructibleElement.Tags.Contains(DownloadableContent9.TagSolitary) || constructibleElement.Tags.Contains(DownloadableContent16.TagSeafaring))))
			{
				continue;
			}
			bool costsMet = true;
			IConstructionCost[] costs = constructibleElement.Costs;
			for (int index = 0; !construction.IsBuyout && costs != null && index < costs.Length && index < construction.CurrentConstructionStock.Length; index++)
			{
				if (costs[index] == null || costs[index].Instant || costs[index].InstantOnCompletion)
				{
					continue;
				}
				float lacking = DepartmentOfTheTreasury.GetProductionCostWithBonus(city.SimulationObject, constructibleElement, costs[index], true) - construction.CurrentConstructionStock[index].Stock;
				if (lacking <= 0f)
				{
					continue;
				}
				float available = this.GetAvailableResource(city, departmentOfTheTreasury, costs[index].ResourceName, availableResources);
				float spent = Math.Min(lacking, available);
				construction.CurrentConstructionStock[index].Stock += spent;
				availableResources[costs[index].ResourceName] = available - spent;
				costsMet &= spent >= lacking;
			}
			if (costsMet && this.TryPayCostsOnCompletion(city, construction, departmentOfTheTreasury))
			{
				this.CompleteConstruction(city, constructionQueue, construction);
			}
		}
		foreach (KeyValuePair<StaticString, float> pair in availableResources)
		{
			float stock;
			if (departmentOfTheTreasury.TryGetResourceStockValue(city.SimulationObject, pair.Key, out stock, true))
			{
				departmentOfTheTreasury.TryTransferResources(city.SimulationObject, pair.Key, pair.Value - stock);
			}
		}
	}

	/// <summary>
	/// The city's stock of the resource and its net income of the turn, read once a turn.
	/// </summary>
	private float GetAvailableResource(City city, DepartmentOfTheTreasury departmentOfTheTreasury, StaticString resourceName, Dictionary<StaticString, float> availableResources)
	{
		float available;
		if (availableResources.TryGetValue(resourceName, out available))
		{
			return available;
		}
		float net;
		departmentOfTheTreasury.TryGetResourceStockValue(city.SimulationObject, resourceName, out available, true);
		if (!departmentOfTheTreasury.TryGetNetResourceValue(city.SimulationObject, resourceName, out net, true) && resourceName == DepartmentOfTheTreasury.Resources.Production)
		{
			net = city.GetPropertyValue(SimulationProperties.NetCityProduction);
		}
		return available + net;
	}

	private bool TryPayCostsOnCompletion(City city, Construction construction, DepartmentOfTheTreasury departmentOfTheTreasury)
	{
		IConstructionCost[] costs = construction.ConstructibleElement.Costs;
		if (costs == null)
		{
			return true;
		}
		IConstructionCost[] costsOnCompletion = costs.Where((IConstructionCost cost) => cost != null && cost.InstantOnCompletion).ToArray();
		float[] amounts = costsOnCompletion.Select((IConstructionCost cost) => -DepartmentOfTheTreasury.GetProductionCostWithBonus(city.SimulationObject, construction.ConstructibleElement, cost, true)).ToArray();
		for (int index = 0; index < costsOnCompletion.Length; index++)
		{
			float amount = amounts[index];
			if (!departmentOfTheTreasury.IsTransferOfResourcePossible(city.SimulationObject, costsOnCompletion[index].ResourceName, ref amount))
			{
				return false;
			}
		}
		for (int index = 0; index < costsOnCompletion.Length; index++)
		{
			departmentOfTheTreasury.TryTransferResources(city.SimulationObject, costsOnCompletion[index].ResourceName, amounts[index]);
		}
		return true;
	}

	/// <summary>
	/// The construction leaves the queue and the repository (what it builds takes its GUID); a unit
	/// joins the city's garrison; the handlers of its kind of element build the rest.
	/// </summary>
	private void CompleteConstruction(City city, ConstructionQueue constructionQueue, Construction construction)
	{
		constructionQueue.Remove(construction);
		if (this.GameEntityRepositoryService != null)
		{
			this.GameEntityRepositoryService.Unregister(construction.GUID);
		}
		Unit unit = DepartmentOfDefense.CreateUnitByDesign(construction.GUID, construction.ConstructibleElement as UnitDesign);
		if (unit != null)
		{
			unit.Refresh(true);
			unit.UpdateExperienceReward(base.Empire);
			city.AddUnit(unit);
			if (this.GameEntityRepositoryService != null)
			{
				this.GameEntityRepositoryService.Register(unit);
			}
			city.Refresh(false);
		}
		ConstructionChangeEventArgs eventArgs = new ConstructionChangeEventArgs(ConstructionChangeEventAction.Completed, city, construction);
		foreach (KeyValuePair<Type, EventHandler<ConstructionChangeEventArgs>> pair in this.constructionChangeEventHandlers.ToArray())
		{
			if (pair.Key.IsInstanceOfType(construction.ConstructibleElement) && pair.Value != null)
			{
				pair.Value(this, eventArgs);
			}
		}
		construction.Dispose();
	}
}
