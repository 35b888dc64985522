using System.Collections;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The processors of the orders that sell to the marketplace: resources from the empire's stock,
/// heroes, and boosters from the vault. The server prices the sale and writes what goes on the market into the order; each
/// client takes the goods from the empire, pays it and puts them on sale.
/// </summary>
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
		order.Price = TradableBooster.GetPriceWithSalesTaxes(order.BoosterDefinitionName, TradableTransactionType.Sellout, (global::Empire)base.Empire, (float)order.GameEntityGUIDs.Length);
		order.Tradables = new ITradable[]
		{
			new TradableBooster
			{
				BoosterDefinitionName = order.BoosterDefinitionName,
				GameEntityGUIDs = order.GameEntityGUIDs,
				Quantity = (float)order.GameEntityGUIDs.Length,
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
