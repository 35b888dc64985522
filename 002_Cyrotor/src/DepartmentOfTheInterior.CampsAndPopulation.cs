using System.Collections;
using Cyrotor;

/// <summary>
/// The department of the interior's processors of the orders that destroy a city improvement or
/// a camp, buy out or sacrifice a city's population and give a fortress another occupant.
/// </summary>
public partial class DepartmentOfTheInterior
{
	private bool DestroyCityImprovementPreprocessor(OrderDestroyCityImprovement order)
	{
		if (this.GetOrderCityImprovement(order.CityImprovementGuid) == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the target is not a city improvement of the empire.");
			return false;
		}
		return true;
	}

	private IEnumerator DestroyCityImprovementProcessor(OrderDestroyCityImprovement order)
	{
		CityImprovement cityImprovement = this.GetOrderCityImprovement(order.CityImprovementGuid);
		if (cityImprovement == null)
		{
			yield break;
		}
		City city = cityImprovement.City;
		city.RemoveCityImprovement(cityImprovement);
		this.GameEntityRepositoryService.Unregister(cityImprovement);
		cityImprovement.Dispose();
		city.Refresh(false);
	}

	private bool DestroyCampPreprocessor(OrderDestroyCamp order)
	{
		if (this.GetOrderCamp(order.CampGuid) == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the target is not a camp of the empire.");
			return false;
		}
		return true;
	}

	private IEnumerator DestroyCampProcessor(OrderDestroyCamp order)
	{
		Camp camp = this.GetOrderCamp(order.CampGuid);
		if (camp != null)
		{
			this.RemoveCamp(camp.City);
		}
		yield break;
	}

	/// <summary>
	/// An empire whose faction may buy out population pays, in its buyout resource, the growth a
	/// city of its own lacks for its next population; not while the city is in a battle nor while
	/// the buyout cools down.
	/// </summary>
	private bool BuyOutPopulationPreprocessor(OrderBuyOutPopulation order)
	{
		City city = this.GetCity(order.CityGuid);
		if (city == null || !DepartmentOfTheInterior.CanBuyoutPopulation(city) || city.IsInEncounter)
		{
			Diagnostics.LogError("Order preprocessing failed because the city cannot buy out population.");
			return false;
		}
		if (base.Empire.GetPropertyValue(SimulationProperties.PopulationBuyoutCooldown) > 0f)
		{
			Diagnostics.LogError("Order preprocessing failed because the population buyout cools down.");
			return false;
		}
		float transfer = -DepartmentOfTheTreasury.GetPopulationBuyOutCost(city);
		if (this.departmentOfTheTreasury == null || !this.departmentOfTheTreasury.IsTransferOfResourcePossible(base.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.Buyout, ref transfer))
		{
			Diagnostics.LogError("Order preprocessing failed because the empire cannot afford the population buyout.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// The cost is paid and the city's growth stock filled up to its next population, which it
	/// reaches at once.
	/// </summary>
	private IEnumerator BuyOutPopulationProcessor(OrderBuyOutPopulation order)
	{
		City city = this.GetCity(order.CityGuid);
		if (city == null)
		{
			yield break;
		}
		float cost = DepartmentOfTheTreasury.GetPopulationBuyOutCost(city);
		if (!this.departmentOfTheTreasury.TryTransferResources(base.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.Buyout, -cost))
		{
			Diagnostics.LogError("Skipping population buyout because the empire cannot pay it.");
			yield break;
		}
		float population = city.GetPropertyValue(SimulationProperties.Population);
		float stock = city.GetPropertyBaseValue(SimulationProperties.CityGrowthStock);
		city.SetPropertyBaseValue(SimulationProperties.CityGrowthStock, System.Math.Max(stock, this.GetGrowthLimit(population + 1f)));
		city.Refresh(false);
		this.ComputeCityPopulation(city, true);
		this.VerifyOverallPopulation(city);
	}

	/// <summary>
	/// A city of the empire sacrifices a population when CanSacrificePopulation allows it; the
	/// server writes the growth the city's stock moves by, down to the limit of one population less.
	/// </summary>
	private bool SacrificePopulationPreprocessor(OrderSacrificePopulation order)
	{
		City city = this.GetCity(order.CityGuid);
		float growth = 0f;
		if (city == null || !DepartmentOfTheInterior.CanSacrificePopulation(city, ref growth))
		{
			Diagnostics.LogError("Order preprocessing failed because the city cannot sacrifice population.");
			return false;
		}
		order.GrowthNeeded = growth;
		return true;
	}

	private IEnumerator SacrificePopulationProcessor(OrderSacrificePopulation order)
	{
		City city = this.GetCity(order.CityGuid);
		if (city == null || !this.departmentOfTheTreasury.TryTransferResources(city.SimulationObject, DepartmentOfTheTreasury.Resources.CityGrowth, order.GrowthNeeded))
		{
			Diagnostics.LogError("Skipping population sacrifice because the city's growth cannot be moved.");
			yield break;
		}
		this.ComputeCityPopulation(city, true);
		this.VerifyOverallPopulation(city);
	}

	private bool SwapFortressOccupantPreprocessor(OrderSwapFortressOccupant order)
	{
		Fortress fortress;
		if (!this.GameEntityRepositoryService.TryGetValue<Fortress>(order.FortressGuid, out fortress) || DepartmentOfTheInterior.Game == null || order.OccupantEmpireIndex < 0 || order.OccupantEmpireIndex >= DepartmentOfTheInterior.Game.Empires.Length)
		{
			Diagnostics.LogError("Order preprocessing failed because the fortress or the occupant is not valid.");
			return false;
		}
		return true;
	}

	private IEnumerator SwapFortressOccupantProcessor(OrderSwapFortressOccupant order)
	{
		Fortress fortress;
		if (this.GameEntityRepositoryService.TryGetValue<Fortress>(order.FortressGuid, out fortress))
		{
			this.SwapFortressOccupant(fortress, DepartmentOfTheInterior.Game.Empires[order.OccupantEmpireIndex]);
		}
		yield break;
	}

	/// <summary>
	/// The improvement of one of the empire's cities that the GUID names; none when it is not one.
	/// </summary>
	private CityImprovement GetOrderCityImprovement(GameEntityGUID guid)
	{
		CityImprovement cityImprovement;
		if (this.GameEntityRepositoryService == null || !this.GameEntityRepositoryService.TryGetValue<CityImprovement>(guid, out cityImprovement) || cityImprovement.City == null || cityImprovement.City.Empire != base.Empire)
		{
			return null;
		}
		return cityImprovement;
	}

	/// <summary>
	/// The camp of one of the empire's cities that the GUID names; none when it is not one.
	/// </summary>
	private Camp GetOrderCamp(GameEntityGUID guid)
	{
		for (int index = 0; index < this.cities.Count; index++)
		{
			if (this.cities[index].Camp != null && this.cities[index].Camp.GUID == guid)
			{
				return this.cities[index].Camp;
			}
		}
		return null;
	}
}
