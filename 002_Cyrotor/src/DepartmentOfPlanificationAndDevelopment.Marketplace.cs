using System.Collections;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The processors of the orders that sell to the marketplace: resources from the empire's stock,
/// heroes, units of its garrisons, and boosters from the vault. The server prices the sale and writes what goes on the market into the order; each
/// client takes the goods from the empire, pays it and puts them on sale. And of those that buy
/// from it: the server prices the purchase, each client makes the empire pay it and gives it the
/// goods.
/// </summary>
[OrderProcessor(typeof(OrderBuyoutTradable), "BuyoutTradable")]
[OrderProcessor(typeof(OrderBuyoutTradableUnit), "BuyoutTradableUnit")]
[OrderProcessor(typeof(OrderSelloutTradableUnits), "SelloutTradableUnits")]
[OrderProcessor(typeof(OrderSelloutTradableResource), "SelloutTradableResource")]
[OrderProcessor(typeof(OrderSelloutTradableHero), "SelloutTradableHero")]
[OrderProcessor(typeof(OrderSelloutTradableBooster), "SelloutTradableBooster")]
public partial class DepartmentOfPlanificationAndDevelopment
{
	/// <summary>
	/// A positive quantity of a resource the market trades, that the empire's stock holds.
	/// </summary>
	private bool SelloutTradableResourcePreprocessor(OrderSelloutTradableResource order)
	{
		TradableCategoryDefinition tradableCategoryDefinition = DepartmentOfPlanificationAndDevelopment.GetTradableCategoryDefinition("TradableResource" + order.ResourceName);
		if (tradableCategoryDefinition == null || DepartmentOfPlanificationAndDevelopment.GetTradeManagementService() == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the market does not trade '{0}'.", order.ResourceName);
			return false;
		}
		DepartmentOfTheTreasury departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		if (order.Quantity <= 0f || departmentOfTheTreasury == null || !departmentOfTheTreasury.CanAfford(order.Quantity, order.ResourceName))
		{
			Diagnostics.LogError("Order preprocessing failed because the empire has not {0} of '{1}' to sell.", order.Quantity, order.ResourceName);
			return false;
		}
		order.Price = TradableResource.GetPriceWithSalesTaxes(order.ResourceName, TradableTransactionType.Sellout, (global::Empire)base.Empire, order.Quantity);
		order.Tradables = new ITradable[]
		{
			new TradableResource
			{
				ResourceName = order.ResourceName,
				Quantity = order.Quantity,
				TradableCategoryDefinition = tradableCategoryDefinition
			}
		};
		return true;
	}

	private IEnumerator SelloutTradableResourceProcessor(OrderSelloutTradableResource order)
	{
		ITradeManagementService tradeManagementService = DepartmentOfPlanificationAndDevelopment.GetTradeManagementService();
		DepartmentOfTheTreasury departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		if (tradeManagementService == null || !departmentOfTheTreasury.TryTransferResources(base.Empire.SimulationObject, order.ResourceName, -order.Quantity))
		{
			Diagnostics.LogError("The sale of {0} '{1}' could not be taken from the empire.", order.Quantity, order.ResourceName);
			yield break;
		}
		departmentOfTheTreasury.TryTransferResources(base.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, order.Price);
		foreach (TradableResource tradableResource in (order.Tradables ?? new ITradable[0]).OfType<TradableResource>())
		{
			tradeManagementService.CollectTradableResource(tradableResource);
			tradeManagementService.NotifyTradableTransactionComplete(TradableTransactionType.Sellout, (global::Empire)base.Empire, tradableResource, order.Quantity, order.Price);
		}
	}

	/// <summary>
	/// A hero of the empire that is free (neither locked nor captive) and not in a battle; the
	/// order carries its price and the tradable that stands for it on the market.
	/// </summary>
	private bool SelloutTradableHeroPreprocessor(OrderSelloutTradableHero order)
	{
		TradableCategoryDefinition tradableCategoryDefinition = DepartmentOfPlanificationAndDevelopment.GetTradableCategoryDefinition(TradableHero.ReadOnlyCategory);
		Unit hero = this.GetSellableHero(order.GameEntityGUID);
		if (tradableCategoryDefinition == null || DepartmentOfPlanificationAndDevelopment.GetTradeManagementService() == null || hero == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the hero is not one of the empire's or the market does not trade heroes.");
			return false;
		}
		if (!DepartmentOfEducation.CanAssignHero(hero) || (hero.Garrison != null && hero.Garrison.IsInEncounter))
		{
			Diagnostics.LogError("Order preprocessing failed because the hero is locked, captive or in a battle.");
			return false;
		}
		TradableHero tradableHero = new TradableHero
		{
			GameEntityGUID = hero.GUID,
			Barcode = hero.UnitDesign.Barcode,
			Level = (short)hero.Level,
			Value = TradableUnit.GetValue(hero),
			Quantity = 1f,
			TradableCategoryDefinition = tradableCategoryDefinition
		};
		order.Price = tradableHero.GetPriceWithSalesTaxes(TradableTransactionType.Sellout, (global::Empire)base.Empire, 1f);
		order.Tradables = new ITradable[] { tradableHero };
		return true;
	}

	/// <summary>
	/// The hero is called back if it spies, leaves its garrison and the empire's heroes, and goes
	/// on sale; the empire is paid.
	/// </summary>
	private IEnumerator SelloutTradableHeroProcessor(OrderSelloutTradableHero order)
	{
		ITradeManagementService tradeManagementService = DepartmentOfPlanificationAndDevelopment.GetTradeManagementService();
		Unit hero = this.GetSellableHero(order.GameEntityGUID);
		TradableHero tradableHero = (order.Tradables != null) ? order.Tradables.OfType<TradableHero>().FirstOrDefault() : null;
		if (tradeManagementService == null || hero == null || tradableHero == null)
		{
			yield break;
		}
		DepartmentOfIntelligence departmentOfIntelligence = base.Empire.GetAgency<DepartmentOfIntelligence>();
		if (departmentOfIntelligence != null)
		{
			departmentOfIntelligence.StopInfiltration(hero);
		}
		DepartmentOfEducation departmentOfEducation = base.Empire.GetAgency<DepartmentOfEducation>();
		departmentOfEducation.UnassignHero(hero);
		departmentOfEducation.InternalRemoveHero(hero);
		base.Empire.GetAgency<DepartmentOfTheTreasury>().TryTransferResources(base.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, order.Price);
		tradeManagementService.CollectTradableUnit(tradableHero, hero, base.Empire.Index);
		tradeManagementService.NotifyTradableTransactionComplete(TradableTransactionType.Sellout, (global::Empire)base.Empire, tradableHero, 1f, order.Price);
	}

	/// <summary>
	/// Boosters of the vault, each of the definition sold; the order carries their price and the
	/// tradable that stacks them on the market.
	/// </summary>
	private bool SelloutTradableBoosterPreprocessor(OrderSelloutTradableBooster order)
	{
		StaticString categoryName = TradableBooster.ReadOnlyCategory + order.BoosterDefinitionName;
		TradableCategoryDefinition tradableCategoryDefinition = DepartmentOfPlanificationAndDevelopment.GetTradableCategoryDefinition(categoryName);
		DepartmentOfEducation departmentOfEducation = base.Empire.GetAgency<DepartmentOfEducation>();
		if (tradableCategoryDefinition == null || DepartmentOfPlanificationAndDevelopment.GetTradeManagementService() == null || departmentOfEducation == null || order.GameEntityGUIDs == null || order.GameEntityGUIDs.Length == 0)
		{
			Diagnostics.LogError("Order preprocessing failed because the market does not trade the booster '{0}'.", order.BoosterDefinitionName);
			return false;
		}
		if (order.GameEntityGUIDs.Distinct().Count() != order.GameEntityGUIDs.Length || order.GameEntityGUIDs.Any((GameEntityGUID guid) => departmentOfEducation.FirstOrDefault(guid) == null || departmentOfEducation.FirstOrDefault(guid).Constructible.Name != order.BoosterDefinitionName))
		{
			Diagnostics.LogError("Order preprocessing failed because a booster sold is not one of the vault's '{0}'.", order.BoosterDefinitionName);
			return false;
		}
		order.Price = TradableBooster.GetPriceWithSalesTaxes(order.BoosterDefinitionName, TradableTransactionType.Sellout, (global::Empire)base.Empire, order.GameEntityGUIDs.Length);
		order.Tradables = new ITradable[]
		{
			new TradableBooster
			{
				BoosterDefinitionName = order.BoosterDefinitionName,
				GameEntityGUIDs = order.GameEntityGUIDs,
				Quantity = order.GameEntityGUIDs.Length,
				TradableCategoryDefinition = tradableCategoryDefinition
			}
		};
		return true;
	}

	private IEnumerator SelloutTradableBoosterProcessor(OrderSelloutTradableBooster order)
	{
		ITradeManagementService tradeManagementService = DepartmentOfPlanificationAndDevelopment.GetTradeManagementService();
		TradableBooster tradableBooster = (order.Tradables != null) ? order.Tradables.OfType<TradableBooster>().FirstOrDefault() : null;
		if (tradeManagementService == null || tradableBooster == null || order.GameEntityGUIDs == null)
		{
			yield break;
		}
		DepartmentOfEducation departmentOfEducation = base.Empire.GetAgency<DepartmentOfEducation>();
		for (int index = 0; index < order.GameEntityGUIDs.Length; index++)
		{
			departmentOfEducation.RemoveVaultItem(order.GameEntityGUIDs[index]);
		}
		base.Empire.GetAgency<DepartmentOfTheTreasury>().TryTransferResources(base.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, order.Price);
		tradeManagementService.CollectTradableBooster(tradableBooster);
		tradeManagementService.NotifyTradableTransactionComplete(TradableTransactionType.Sellout, (global::Empire)base.Empire, tradableBooster, tradableBooster.Quantity, order.Price);
	}

	/// <summary>
	/// A quantity the market has of a tradable the empire may see and trade (resources and
	/// boosters once their technology is researched and while no ban holds, units and heroes once
	/// theirs are), at a price the empire can pay; the order gets the price and the category's
	/// tendency once the purchase has pushed it up.
	/// </summary>
	private bool BuyoutTradablePreprocessor(OrderBuyoutTradable order)
	{
		ITradeManagementService tradeManagementService = DepartmentOfPlanificationAndDevelopment.GetTradeManagementService();
		ITradable found;
		Tradable tradable = (tradeManagementService != null && tradeManagementService.TryGetTradableByUID(order.TradableUID, out found)) ? found as Tradable : null;
		if (tradable == null || !tradable.IsTradableValid((global::Empire)base.Empire) || order.Quantity <= 0f || order.Quantity > tradable.Quantity)
		{
			Diagnostics.LogError("Order preprocessing failed because the market has not {0} of the tradable {1}.", order.Quantity, order.TradableUID);
			return false;
		}
		DepartmentOfScience departmentOfScience = base.Empire.GetAgency<DepartmentOfScience>();
		StaticString technologyName = (tradable is TradableHero) ? TechnologyDefinition.Names.MarketplaceHeroes : TechnologyDefinition.Names.MarketplaceMercenaries;
		if (departmentOfScience == null || ((tradable is TradableUnit) ? departmentOfScience.GetTechnologyState(technologyName) != DepartmentOfScience.ConstructibleElement.State.Researched : !departmentOfScience.CanTradeResourcesAndBoosters(false)))
		{
			Diagnostics.LogError("Order preprocessing failed because the empire may not buy the tradable {0}.", order.TradableUID);
			return false;
		}
		order.Price = tradable.GetPriceWithSalesTaxes(TradableTransactionType.Buyout, (global::Empire)base.Empire, order.Quantity);
		DepartmentOfTheTreasury departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		if (departmentOfTheTreasury == null || !departmentOfTheTreasury.CanAfford(order.Price, DepartmentOfTheTreasury.Resources.EmpireMoney))
		{
			Diagnostics.LogError("Order preprocessing failed because the empire cannot pay {0} for the tradable {1}.", order.Price, order.TradableUID);
			return false;
		}
		TradableCategoryTendency tendency;
		tradeManagementService.TryGetTradableCategoryState(tradable.TradableCategoryDefinition.Name, out tendency);
		order.UpdatedTradableCategoryTendency = ((tendency != null) ? tendency.Value : 0f) + tradable.TradableCategoryDefinition.SensitivityToInflation * order.Quantity;
		return true;
	}

	private IEnumerator BuyoutTradableProcessor(OrderBuyoutTradable order)
	{
		this.Buyout(order, new object[0]);
		yield break;
	}

	/// <summary>
	/// A unit (or a hero) bought goes to a garrison of the empire (its main city when none is
	/// given).
	/// </summary>
	private bool BuyoutTradableUnitPreprocessor(OrderBuyoutTradableUnit order)
	{
		if (order.Destination.IsValid && this.GetEmpireGarrison(order.Destination) == null)
		{
			Diagnostics.LogError("Order preprocessing failed because {0} is no garrison of the empire.", order.Destination);
			return false;
		}
		return this.BuyoutTradablePreprocessor(order);
	}

	private IEnumerator BuyoutTradableUnitProcessor(OrderBuyoutTradableUnit order)
	{
		Garrison garrison = order.Destination.IsValid ? this.GetEmpireGarrison(order.Destination) : null;
		this.Buyout(order, (garrison != null) ? new object[] { garrison, order.SpawnLocation, order.SpawnNewArmyGUID } : new object[0]);
		yield break;
	}

	/// <summary>
	/// Units of the empire's garrisons (no hero), none of them in a battle, that the market
	/// trades; the order carries their price and the tradables that stand for them.
	/// </summary>
	private bool SelloutTradableUnitsPreprocessor(OrderSelloutTradableUnits order)
	{
		TradableCategoryDefinition tradableCategoryDefinition = DepartmentOfPlanificationAndDevelopment.GetTradableCategoryDefinition(TradableUnit.ReadOnlyCategory);
		if (tradableCategoryDefinition == null || DepartmentOfPlanificationAndDevelopment.GetTradeManagementService() == null || order.GameEntityGUIDs == null || order.GameEntityGUIDs.Length == 0 || order.GameEntityGUIDs.Distinct().Count() != order.GameEntityGUIDs.Length)
		{
			Diagnostics.LogError("Order preprocessing failed because the market does not trade units or no unit is sold.");
			return false;
		}
		Unit[] units = order.GameEntityGUIDs.Select((GameEntityGUID guid) => this.GetSellableUnit(guid)).ToArray();
		if (units.Any((Unit unit) => unit == null || unit.Garrison.IsInEncounter))
		{
			Diagnostics.LogError("Order preprocessing failed because a unit sold is not one of the empire's garrisons' or is in a battle.");
			return false;
		}
		order.Tradables = units.Select((Unit unit) => new TradableUnit
		{
			GameEntityGUID = unit.GUID,
			Barcode = unit.UnitDesign.Barcode,
			Level = (short)unit.Level,
			Value = TradableUnit.GetValue(unit),
			Quantity = 1f,
			TradableCategoryDefinition = tradableCategoryDefinition
		}).ToArray<ITradable>();
		order.Price = units.Sum((Unit unit) => TradableUnit.GetPriceWithSalesTaxes(unit, TradableTransactionType.Sellout, (global::Empire)base.Empire, 1f));
		return true;
	}

	/// <summary>
	/// The units leave their garrisons and the game's entities (the market holds them until a
	/// buyer's empire registers them again) and go on sale; the empire is paid.
	/// </summary>
	private IEnumerator SelloutTradableUnitsProcessor(OrderSelloutTradableUnits order)
	{
		ITradeManagementService tradeManagementService = DepartmentOfPlanificationAndDevelopment.GetTradeManagementService();
		if (tradeManagementService == null || order.Tradables == null)
		{
			yield break;
		}
		base.Empire.GetAgency<DepartmentOfTheTreasury>().TryTransferResources(base.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, order.Price);
		foreach (TradableUnit tradableUnit in order.Tradables.OfType<TradableUnit>())
		{
			Unit unit = this.GetSellableUnit(tradableUnit.GameEntityGUID);
			if (unit == null)
			{
				continue;
			}
			Garrison garrison = unit.Garrison;
			garrison.RemoveUnit(unit);
			Army army = garrison as Army;
			if (army != null && army.IsEmpty)
			{
				base.Empire.GetAgency<DepartmentOfDefense>().RemoveArmy(army);
			}
			IGameEntityRepositoryService gameEntityRepositoryService = DepartmentOfEducation.GetGameEntityRepositoryService();
			if (gameEntityRepositoryService != null)
			{
				gameEntityRepositoryService.Unregister(unit);
			}
			tradeManagementService.CollectTradableUnit(tradableUnit, unit, base.Empire.Index);
			tradeManagementService.NotifyTradableTransactionComplete(TradableTransactionType.Sellout, (global::Empire)base.Empire, tradableUnit, 1f, order.Price / order.Tradables.Length);
		}
	}

	/// <summary>
	/// The empire pays the price, the market gives it the quantity bought (or, when it cannot, the
	/// price back) and its category takes the tendency the purchase gave it.
	/// </summary>
	private void Buyout(OrderBuyoutTradable order, object[] parameters)
	{
		ITradeManagementService tradeManagementService = DepartmentOfPlanificationAndDevelopment.GetTradeManagementService();
		DepartmentOfTheTreasury departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		ITradable tradable;
		if (tradeManagementService == null || !tradeManagementService.TryGetTradableByUID(order.TradableUID, out tradable) || !departmentOfTheTreasury.TryTransferResources(base.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, -order.Price))
		{
			Diagnostics.LogError("The purchase of the tradable {0} could not be paid.", order.TradableUID);
			return;
		}
		StaticString tradableCategoryName = ((Tradable)tradable).TradableCategoryDefinition.Name;
		if (!tradeManagementService.TryConsumeTradableAndAllocateTo(order.TradableUID, order.Quantity, (global::Empire)base.Empire, parameters))
		{
			Diagnostics.LogError("The tradable {0} could not be given to the empire.", order.TradableUID);
			departmentOfTheTreasury.TryTransferResources(base.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, order.Price);
			return;
		}
		tradeManagementService.SetTendency(tradableCategoryName, order.UpdatedTradableCategoryTendency);
		tradeManagementService.NotifyTradableTransactionComplete(TradableTransactionType.Buyout, (global::Empire)base.Empire, tradable, order.Quantity, order.Price);
	}

	private Garrison GetEmpireGarrison(GameEntityGUID guid)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = DepartmentOfEducation.GetGameEntityRepositoryService();
		Garrison garrison;
		return (gameEntityRepositoryService != null && gameEntityRepositoryService.TryGetValue<Garrison>(guid, out garrison) && garrison.Empire == base.Empire) ? garrison : null;
	}

	/// <summary>
	/// A unit (not a hero) of one of the empire's garrisons.
	/// </summary>
	private Unit GetSellableUnit(GameEntityGUID unitGuid)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = DepartmentOfEducation.GetGameEntityRepositoryService();
		Unit unit;
		if (gameEntityRepositoryService == null || !gameEntityRepositoryService.TryGetValue<Unit>(unitGuid, out unit) || unit.Garrison == null || unit.Garrison.Empire != base.Empire || unit.Garrison.Hero == unit || !unit.Garrison.StandardUnits.Contains(unit))
		{
			return null;
		}
		return unit;
	}

	private Unit GetSellableHero(GameEntityGUID heroGuid)
	{
		DepartmentOfEducation departmentOfEducation = base.Empire.GetAgency<DepartmentOfEducation>();
		return (departmentOfEducation != null) ? departmentOfEducation.Heroes.FirstOrDefault((Unit hero) => hero.GUID == heroGuid) : null;
	}

	private static TradableCategoryDefinition GetTradableCategoryDefinition(StaticString name)
	{
		IDatabase<TradableCategoryDefinition> database = Databases.GetDatabase<TradableCategoryDefinition>(false);
		TradableCategoryDefinition tradableCategoryDefinition;
		return (database != null && database.TryGetValue(name, out tradableCategoryDefinition)) ? tradableCategoryDefinition : null;
	}

	private static ITradeManagementService GetTradeManagementService()
	{
		IGameService gameService = Services.GetService<IGameService>();
		return (gameService != null && gameService.Game != null) ? gameService.Game.Services.GetService<ITradeManagementService>() : null;
	}
}
