/*
 * Binary-serializable market item with a UID, quantity, category, exclusion bits and market turn
 * counters. Its validity, reference name and taxed price are checked per empire.
 */
using Cyrotor.IO;

public interface ITradable : IBinarySerializable
{
  int EmpireExclusionBits { get; }

  float Quantity { get; }

  TradableCategoryDefinition TradableCategoryDefinition { get; }

  int TurnWhenFirstPlacedOnMarket { get; }

  int TurnWhenLastExchangedOnMarket { get; }

  int TurnWhenLastHitOnMarket { get; }

  ulong UID { get; }

  bool IsTradableValid(Empire empire);

  float GetPriceWithSalesTaxes(TradableTransactionType transactionType, Empire empire);

  /// <summary>
  /// This overload prices an explicit quantity, while the one above takes no quantity argument.
  /// </summary>
  float GetPriceWithSalesTaxes(TradableTransactionType transactionType, Empire empire, float quantity);

  bool TryGetReferenceName(Empire empire, out string referenceName);
}
