/*
 * Market service: it creates tradables from boosters, heroes, units or resources, and collects
 * them back. It consumes, reserves or allocates tradables by uid and quantity, and tracks category
 * tendencies and past transactions. It replicates units and unit designs, and raises
 * collection-change and transaction-complete events.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

public interface ITradeManagementService : IService, IDumpable
{
  event EventHandler<TradableCollectionChangeEventArgs> CollectionChange;

  event EventHandler<TradableTransactionCompleteEventArgs> TransactionComplete;

  void Clear();

  /// <summary>
  /// The params array lets a booster tradable carry any number of entity GUIDs, including none.
  /// </summary>
  Tradable CreateNewTradableBooster(StaticString boosterDefinitionName, float quantity, params GameEntityGUID[] gameEntityGUIDs);

  Tradable CreateNewTradableHero(Unit unit);

  Tradable CreateNewTradableUnit(Unit unit);

  Tradable CreateNewTradableResources(StaticString resourceName, float quantity);

  void Collect();

  bool CollectTradableBooster(TradableBooster tradableBooster);

  /// <summary>
  /// Unlike the other collectors, this one also takes the target Unit and an empire index.
  /// </summary>
  bool CollectTradableUnit(TradableUnit tradableUnit, Unit unit, int empireIndex);

  bool CollectTradableResource(TradableResource tradableResource);

  ReadOnlyCollection<TradableTransaction> GetPastTransactions();

  void NotifyTradableTransactionComplete(TradableTransactionType transactionType, Empire empire, ITradable tradable, float quantity, float price);

  void OnBeginTurn();

  void RefreshEmpireExclusionBits(Tradable tradable, int bits);

  void ReplicateUnit(Unit unit);

  void ReplicateUnitDesign(UnitDesign unitDesign);

  void SetTendency(StaticString tradableCategoryName, float tendency);

  bool TryConsumeTradable(ulong uid, float quantity);

  /// <summary>
  /// Beyond uid and quantity, this names an Empire to allocate to and accepts extra untyped
  /// parameters.
  /// </summary>
  bool TryConsumeTradableAndAllocateTo(ulong uid, float quantity, Empire empire, params object[] parameters);

  bool TryGetTradableByUID(ulong uid, out ITradable tradable);

  bool TryGetTradableCategories(out List<TradableCategoryDefinition> tradableCategoryDefinitions);

  bool TryGetTradableCategoryState(StaticString tradableCategoryName, out TradableCategoryTendency state);

  /// <summary>
  /// This overload returns the category's stock factor alongside its tendency.
  /// </summary>
  bool TryGetTradableCategoryState(StaticString tradableCategoryName, out TradableCategoryTendency tendency, out TradableCategoryStockFactor stockFactor);

  bool TryGetTradables(StaticString tradableCategoryName, out List<ITradable> tradables);

  bool TryGetTradablesByCategory(StaticString tradableCategoryCategory, out List<ITradable> tradables);

  bool TryRetrieveUnit(GameEntityGUID gameEntityGUID, out Unit unit);

  /// <summary>
  /// Units are retrieved by GameEntityGUID, while unit designs are retrieved by a ulong barcode.
  /// </summary>
  bool TryRetrieveUnitDesign(ulong barcode, out UnitDesign unitDesign);

  bool TryReserveTradable(ulong uid, float quantity, out ITradable tradable);

  /// <summary>
  /// Takes a category definition and an amount, and returns a float.
  /// </summary>
  float UpdateTendency(TradableCategoryDefinition tradableCategoryDefinition, float amount);
}
