using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// The treasury's costs: what a construction costs once the context's multipliers apply (a
/// property "{Resource}CostMultiplier" of the context, when it has one), what buying out the rest
/// of a construction or a city's next population costs, and what healing units costs.
/// </summary>
public partial class DepartmentOfTheTreasury
{
	/// <summary>
	/// The city property multiplying the production left to buy out (1 when the city has none).
	/// </summary>
	public static readonly StaticString BuyoutCostMultiplier = new StaticString("BuyoutCostMultiplier");

	/// <summary>
	/// The city property multiplying the growth left to buy out for the next population.
	/// </summary>
	public static readonly StaticString PopulationBuyoutCostMultiplier = new StaticString("PopulationBuyoutCostMultiplier");

	/// <summary>
	/// The cost's value for the context, times the context's multiplier of the cost's resource.
	/// </summary>
	public static float GetProductionCostWithBonus(SimulationObject context, ConstructibleElement constructibleElement, IConstructionCost constructionCost, bool applyMultiplier = true)
	{
		if (constructionCost == null)
		{
			return 0f;
		}
		float value = constructionCost.GetValue(context);
		if (applyMultiplier)
		{
			value *= DepartmentOfTheTreasury.GetCostMultiplier(context, constructionCost.ResourceName);
		}
		return value;
	}

	/// <summary>
	/// The element's (non-instant) costs in the resource, for the context, multipliers applied.
	/// </summary>
	public static float GetProductionCostWithBonus(SimulationObject context, ConstructibleElement constructibleElement, StaticString resourceName)
	{
		if (constructibleElement == null || constructibleElement.Costs == null)
		{
			return 0f;
		}
		float value = 0f;
		for (int index = 0; index < constructibleElement.Costs.Length; index++)
		{
			IConstructionCost constructionCost = constructibleElement.Costs[index];
			if (constructionCost != null && !constructionCost.Instant && !constructionCost.InstantOnCompletion && constructionCost.ResourceName == resourceName)
			{
				value += DepartmentOfTheTreasury.GetProductionCostWithBonus(context, constructibleElement, constructionCost, true);
			}
		}
		return value;
	}

	/// <summary>
	/// What buying out the rest of the city's construction costs: the production it still lacks
	/// (its costs, multipliers applied, less what it stocked), times the city's buyout multiplier.
	/// </summary>
	public static float GetBuyoutCostWithBonus(City city, Construction construction)
	{
		if (city == null || construction == null || construction.ConstructibleElement == null || construction.ConstructibleElement.Costs == null)
		{
			return 0f;
		}
		float remaining = 0f;
		IConstructionCost[] costs = construction.ConstructibleElement.Costs;
		for (int index = 0; index < costs.Length; index++)
		{
			if (costs[index] == null || costs[index].Instant || costs[index].InstantOnCompletion)
			{
				continue;
			}
			float cost = DepartmentOfTheTreasury.GetProductionCostWithBonus(city.SimulationObject, construction.ConstructibleElement, costs[index], true);
			float stock = (construction.CurrentConstructionStock != null && index < construction.CurrentConstructionStock.Length && construction.CurrentConstructionStock[index] != null) ? construction.CurrentConstructionStock[index].Stock : 0f;
			remaining += Math.Max(0f, cost - stock);
		}
		return remaining * DepartmentOfTheTreasury.GetMultiplier(city.SimulationObject, DepartmentOfTheTreasury.BuyoutCostMultiplier);
	}

	/// <summary>
	/// What buying the city's next population costs: the growth it lacks to reach the next
	/// population, times the city's population buyout multiplier.
	/// </summary>
	public static float GetPopulationBuyOutCost(City city)
	{
		if (city == null)
		{
			return 0f;
		}
		float population = city.GetPropertyValue(SimulationProperties.Population);
		float stock = city.GetPropertyValue(SimulationProperties.CityGrowthStock);
		float missingGrowth = Math.Max(0f, DepartmentOfTheInterior.ComputeGrowthLimit(city.SimulationObject, population + 1f) - stock);
		return missingGrowth * DepartmentOfTheTreasury.GetMultiplier(city.SimulationObject, DepartmentOfTheTreasury.PopulationBuyoutCostMultiplier);
	}

	/// <summary>
	/// What healing the units at once costs (in money): the health each lacks, times its healing
	/// cost multiplier.
	/// </summary>
	public ConstructionCost GetUnitHealCost(IEnumerable<Unit> units)
	{
		float value = 0f;
		if (units != null)
		{
			foreach (Unit unit in units)
			{
				if (unit == null)
				{
					continue;
				}
				float missingHealth = Math.Max(0f, unit.GetPropertyValue(SimulationProperties.MaximumHealth) - unit.GetPropertyValue(SimulationProperties.Health));
				value += missingHealth * DepartmentOfTheTreasury.GetMultiplier(unit.SimulationObject, SimulationProperties.HealingCostMultiplier);
			}
		}
		return new ConstructionCost(DepartmentOfTheTreasury.Resources.EmpireMoney, value, true, false);
	}

	public ConstructionCost GetUnitHealCost(Unit unit)
	{
		return this.GetUnitHealCost(new Unit[]
		{
			unit
		});
	}

	/// <summary>
	/// Whether the empire can pay the element's instant costs now.
	/// </summary>
	public bool CheckConstructibleInstantCosts(Cyrotor.Unity.Game.Empire empire, ConstructibleElement constructibleElement)
	{
		if (empire == null || constructibleElement == null)
		{
			return false;
		}
		if (constructibleElement.Costs == null)
		{
			return true;
		}
		for (int index = 0; index < constructibleElement.Costs.Length; index++)
		{
			IConstructionCost constructionCost = constructibleElement.Costs[index];
			if (constructionCost == null || !constructionCost.Instant)
			{
				continue;
			}
			float value = DepartmentOfTheTreasury.GetProductionCostWithBonus(empire.SimulationObject, constructibleElement, constructionCost, true);
			if (!this.CanAfford(value, constructionCost.ResourceName))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The element's instant costs for the empire (one stock a cost: the resource resolved for the
	/// empire, the amount with its multipliers), and whether the empire can pay them all now.
	/// </summary>
	public bool GetInstantConstructionResourceCostForBuyout(Cyrotor.Unity.Game.Empire empire, ConstructibleElement constructibleElement, out ConstructionResourceStock[] constructionResourceStocks)
	{
		List<ConstructionResourceStock> stocks = new List<ConstructionResourceStock>();
		bool affordable = empire != null && constructibleElement != null;
		if (affordable && constructibleElement.Costs != null)
		{
			for (int index = 0; index < constructibleElement.Costs.Length; index++)
			{
				IConstructionCost constructionCost = constructibleElement.Costs[index];
				if (constructionCost == null || !constructionCost.Instant)
				{
					continue;
				}
				ConstructionResourceStock stock = new ConstructionResourceStock(constructionCost.ResourceName, empire.SimulationObject);
				stock.Stock = DepartmentOfTheTreasury.GetProductionCostWithBonus(empire.SimulationObject, constructibleElement, constructionCost, true);
				stocks.Add(stock);
				if (!this.CanAfford(stock.Stock, constructionCost.ResourceName))
				{
					affordable = false;
				}
			}
		}
		constructionResourceStocks = stocks.ToArray();
		return affordable;
	}

	/// <summary>
	/// The instant costs of the element that the empire's stocks don't cover, with what is asked
	/// and what lacks; empty when it can pay them all.
	/// </summary>
	public List<MissingResource> GetConstructibleMissingRessources(Cyrotor.Unity.Game.Empire empire, ConstructibleElement constructibleElement)
	{
		List<MissingResource> missingResources = new List<MissingResource>();
		ConstructionResourceStock[] costs;
		this.GetInstantConstructionResourceCostForBuyout(empire, constructibleElement, out costs);
		for (int index = 0; index < costs.Length; index++)
		{
			float stock;
			if (!this.TryGetResourceStockValue(empire.SimulationObject, costs[index].PropertyName, out stock, true))
			{
				stock = 0f;
			}
			if (stock < costs[index].Stock)
			{
				missingResources.Add(new MissingResource
				{
					ResourceName = costs[index].PropertyName,
					AskedResourceValue = costs[index].Stock,
					MissingResourceValue = costs[index].Stock - stock
				});
			}
		}
		return missingResources;
	}

	/// <summary>
	/// The strategic resource the empire chose as its affinity (the one whose "Affinity{Name}"
	/// descriptor the empire holds); null when it chose none.
	/// </summary>
	public ResourceDefinition GetAffinityStrategicResource()
	{
		IDatabase<ResourceDefinition> database = Databases.GetDatabase<ResourceDefinition>(false);
		if (database == null || base.Empire == null)
		{
			return null;
		}
		foreach (ResourceDefinition resourceDefinition in database)
		{
			if (resourceDefinition.ResourceType == ResourceDefinition.Type.Strategic && base.Empire.SimulationObject.Tags.Contains(new StaticString("Affinity" + resourceDefinition.Name)))
			{
				return resourceDefinition;
			}
		}
		return null;
	}

	/// <summary>
	/// What an amount of something the empire pays for (health to heal, a bribe, ...) costs in the
	/// resource: the amount times the empire's multiplier of that kind ("{Kind}CostMultiplier") and
	/// its multiplier of the resource ("{Resource}CostMultiplier"), each 1 when it has none.
	/// </summary>
	public static float ConvertCostsTo(StaticString resourceName, StaticString costName, float value, Cyrotor.Unity.Game.Empire empire)
	{
		if (empire == null || empire.SimulationObject == null)
		{
			return value;
		}
		float multiplier = DepartmentOfTheTreasury.GetCostMultiplier(empire.SimulationObject, costName);
		return value * multiplier * DepartmentOfTheTreasury.GetCostMultiplier(empire.SimulationObject, resourceName);
	}

	private static float GetCostMultiplier(SimulationObject context, StaticString resourceName)
	{
		if (context == null || StaticString.IsNullOrEmpty(resourceName))
		{
			return 1f;
		}
		return DepartmentOfTheTreasury.GetMultiplier(context, new StaticString(resourceName + "CostMultiplier"));
	}

	/// <summary>
	/// The context's multiplier property; 1 (no change) when the context has no such property.
	/// </summary>
	private static float GetMultiplier(SimulationObject context, StaticString propertyName)
	{
		SimulationProperty property = (context == null) ? null : context.GetProperty(propertyName);
		return (property == null) ? 1f : property.Value;
	}
}
