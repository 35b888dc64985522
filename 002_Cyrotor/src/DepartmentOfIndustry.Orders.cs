using System.Collections;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The department of industry's processors of the orders on a city's construction queue: queue
/// a construction, cancel it, buy it out, move it in the queue.
/// </summary>
[OrderProcessor(typeof(OrderQueueConstruction), "QueueConstruction")]
[OrderProcessor(typeof(OrderCancelConstruction), "CancelConstruction")]
[OrderProcessor(typeof(OrderBuyoutConstruction), "BuyoutConstruction")]
[OrderProcessor(typeof(OrderMoveConstruction), "MoveConstruction")]
public partial class DepartmentOfIndustry
{
	private IGameEntityRepositoryService GameEntityRepositoryService { get; set; }

	/// <summary>
	/// An element the empire may build (a unit design by its full name), in a city of the empire;
	/// a unique one only once in the queue; the element's instant costs, which the order gets
	/// with the construction's new GUID, must be affordable now.
	/// </summary>
	private bool QueueConstructionPreprocessor(OrderQueueConstruction order)
	{
		City city;
		ConstructionQueue constructionQueue;
		if (!this.TryGetCityQueue(order.ContextGUID, out city, out constructionQueue))
		{
			return false;
		}
		ConstructibleElement constructibleElement = this.GetConstructibleElement(order.ConstructibleElementName);
		if (constructibleElement == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the constructible element '{0}' is not available to the empire.", order.ConstructibleElementName);
			return false;
		}
		if (constructibleElement.IsUnique && constructionQueue.Contains(constructibleElement))
		{
			Diagnostics.LogError("Order preprocessing failed because the unique element '{0}' is queued already.", order.ConstructibleElementName);
			return false;
		}
		DepartmentOfTheTreasury departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		ConstructionResourceStock[] resourceStocks;
		if (departmentOfTheTreasury == null || !departmentOfTheTreasury.GetInstantConstructionResourceCostForBuyout(base.Empire, constructibleElement, out resourceStocks))
		{
			Diagnostics.LogError("Order preprocessing failed because the empire cannot pay the instant costs of '{0}'.", order.ConstructibleElementName);
			return false;
		}
		if (this.GameEntityRepositoryService == null)
		{
			Diagnostics.LogError("Order preprocessing failed because there is no game entity repository to give the construction a GUID.");
			return false;
		}
		order.ConstructionGameEntityGUID = this.GameEntityRepositoryService.GenerateGUID();
		order.ResourceStocks = resourceStocks;
		return true;
	}

	/// <summary>
	/// The instant costs are taken from the empire and kept in the construction's stock (one order
	/// stock for each instant cost, in the costs' order); the construction goes to the end of the
	/// queue, or first when the player asked so.
	/// </summary>
	private IEnumerator QueueConstructionProcessor(OrderQueueConstruction order)
	{
		City city;
		ConstructionQueue constructionQueue;
		ConstructibleElement constructibleElement = this.GetConstructibleElement(order.ConstructibleElementName);
		if (constructibleElement == null || !this.TryGetCityQueue(order.ContextGUID, out city, out constructionQueue))
		{
			yield break;
		}
		global::Empire empire = base.Empire as global::Empire;
		StaticString affinityMappingName = (empire != null && empire.Faction != null && empire.Faction.AffinityMapping != null) ? empire.Faction.AffinityMapping.Name : StaticString.Empty;
		Construction construction = Construction.Instantiate(constructibleElement, order.ConstructionGameEntityGUID, affinityMappingName, city.SimulationObject);
		construction.WorldPosition = order.WorldPosition;
		DepartmentOfTheTreasury departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		int stockIndex = 0;
		for (int index = 0; constructibleElement.Costs != null && index < constructibleElement.Costs.Length; index++)
		{
			if (constructibleElement.Costs[index] == null || !constructibleElement.Costs[index].Instant || order.ResourceStocks == null || stockIndex >= order.ResourceStocks.Length)
			{
				continue;
			}
			ConstructionResourceStock paid = order.ResourceStocks[stockIndex++];
			if (departmentOfTheTreasury.TryTransferResources(base.Empire.SimulationObject, paid.PropertyName, -paid.Stock))
			{
				construction.CurrentConstructionStock[index].Stock = paid.Stock;
			}
		}
		if (this.GameEntityRepositoryService != null)
		{
			this.GameEntityRepositoryService.Register(construction);
		}
		constructionQueue.Enqueue(construction);
		if (order.InsertAtFirstPlace && constructionQueue.Length > 1)
		{
			constructionQueue.Move(construction, 0);
		}
	}

	private bool CancelConstructionPreprocessor(OrderCancelConstruction order)
	{
		City city;
		ConstructionQueue constructionQueue;
		return this.TryGetQueuedConstruction(order.ContextGUID, order.ConstructionGameEntityGUID, out city, out constructionQueue) != null;
	}

	/// <summary>
	/// The construction leaves the queue; what it holds of its instant costs goes back to the
	/// empire (the production it stocked and a buyout paid are lost, as the queue panel warns).
	/// </summary>
	private IEnumerator CancelConstructionProcessor(OrderCancelConstruction order)
	{
		City city;
		ConstructionQueue constructionQueue;
		Construction construction = this.TryGetQueuedConstruction(order.ContextGUID, order.ConstructionGameEntityGUID, out city, out constructionQueue);
		if (construction == null)
		{
			yield break;
		}
		constructionQueue.Remove(construction);
		DepartmentOfTheTreasury departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		IConstructionCost[] costs = construction.ConstructibleElement.Costs;
		for (int index = 0; costs != null && index < costs.Length && index < construction.CurrentConstructionStock.Length; index++)
		{
			if (costs[index] != null && costs[index].Instant && construction.CurrentConstructionStock[index].Stock > 0f)
			{
				departmentOfTheTreasury.TryTransferResources(base.Empire.SimulationObject, construction.CurrentConstructionStock[index].PropertyName, construction.CurrentConstructionStock[index].Stock);
			}
		}
		if (this.GameEntityRepositoryService != null)
		{
			this.GameEntityRepositoryService.Unregister(construction.GUID);
		}
		construction.Dispose();
	}

	/// <summary>
	/// A construction not bought out yet, whose buyout cost (what it lacks, times the city's
	/// multiplier) the empire's buyout resource covers; the order carries that cost.
	/// </summary>
	private bool BuyoutConstructionPreprocessor(OrderBuyoutConstruction order)
	{
		City city;
		ConstructionQueue constructionQueue;
		Construction construction = this.TryGetQueuedConstruction(order.ContextGUID, order.ConstructionGameEntityGUID, out city, out constructionQueue);
		if (construction == null)
		{
			return false;
		}
		if (construction.IsBuyout)
		{
			Diagnostics.LogError("Order preprocessing failed because the construction is bought out already.");
			return false;
		}
		float cost = DepartmentOfTheTreasury.GetBuyoutCostWithBonus(city, construction);
		float withdrawal = -cost;
		DepartmentOfTheTreasury departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		if (cost > 0f && (departmentOfTheTreasury == null || !departmentOfTheTreasury.IsTransferOfResourcePossible(base.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.Buyout, ref withdrawal)))
		{
			Diagnostics.LogError("Order preprocessing failed because the empire cannot pay the buyout ({0}).", cost);
			return false;
		}
		order.BuyoutCost = cost;
		return true;
	}

	private IEnumerator BuyoutConstructionProcessor(OrderBuyoutConstruction order)
	{
		City city;
		ConstructionQueue constructionQueue;
		Construction construction = this.TryGetQueuedConstruction(order.ContextGUID, order.ConstructionGameEntityGUID, out city, out constructionQueue);
		if (construction == null)
		{
			yield break;
		}
		if (order.BuyoutCost > 0f && !base.Empire.GetAgency<DepartmentOfTheTreasury>().TryTransferResources(base.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.Buyout, -order.BuyoutCost))
		{
			Diagnostics.LogError("The buyout of construction {0} could not be paid.", construction.GUID);
			yield break;
		}
		construction.IsBuyout = true;
	}

	/// <summary>
	/// The wanted index is brought within the queue.
	/// </summary>
	private bool MoveConstructionPreprocessor(OrderMoveConstruction order)
	{
		City city;
		ConstructionQueue constructionQueue;
		if (this.TryGetQueuedConstruction(order.ContextGUID, order.ConstructionGameEntityGUID, out city, out constructionQueue) == null)
		{
			return false;
		}
		order.WantedPositionIndex = System.Math.Max(0, System.Math.Min(order.WantedPositionIndex, constructionQueue.Length - 1));
		return true;
	}

	private IEnumerator MoveConstructionProcessor(OrderMoveConstruction order)
	{
		City city;
		ConstructionQueue constructionQueue;
		Construction construction = this.TryGetQueuedConstruction(order.ContextGUID, order.ConstructionGameEntityGUID, out city, out constructionQueue);
		if (construction != null && order.WantedPositionIndex >= 0 && order.WantedPositionIndex < constructionQueue.Length)
		{
			constructionQueue.Move(construction, order.WantedPositionIndex);
		}
		yield break;
	}

	/// <summary>
	/// An element of the database that the empire may build, or one of its unit designs by full
	/// name (the name the orders carry for units).
	/// </summary>
	private ConstructibleElement GetConstructibleElement(StaticString name)
	{
		ConstructibleElement constructibleElement;
		if (this.ConstructibleElementDatabase.TryGetValue(name, out constructibleElement))
		{
			return constructibleElement;
		}
		IUnitDesignDatabase unitDesignDatabase = base.Empire.GetAgency<DepartmentOfDefense>();
		if (unitDesignDatabase == null)
		{
			return null;
		}
		return unitDesignDatabase.GetAvailableUnitDesignsAsEnumerable().FirstOrDefault((UnitDesign unitDesign) => unitDesign.FullName == name);
	}

	private bool TryGetCityQueue(GameEntityGUID cityGUID, out City city, out ConstructionQueue constructionQueue)
	{
		DepartmentOfTheInterior departmentOfTheInterior = base.Empire.GetAgency<DepartmentOfTheInterior>();
		city = (departmentOfTheInterior != null) ? departmentOfTheInterior.Cities.FirstOrDefault((City match) => match.GUID == cityGUID) : null;
		constructionQueue = this.GetConstructionQueue(city);
		if (constructionQueue == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the context {0} is not a city of the empire with a construction queue.", cityGUID);
			return false;
		}
		return true;
	}

	private Construction TryGetQueuedConstruction(GameEntityGUID cityGUID, GameEntityGUID constructionGUID, out City city, out ConstructionQueue constructionQueue)
	{
		if (!this.TryGetCityQueue(cityGUID, out city, out constructionQueue))
		{
			return null;
		}
		Construction construction = constructionQueue.Get((Construction match) => match.GUID == constructionGUID);
		if (construction == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the construction {0} is not in the queue of the city.", constructionGUID);
		}
		return construction;
	}
}
