using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using UnityEngine;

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
  /// This overload prices an explicit quantity. The one above takes no quantity argument.
  /// </summary>
  float GetPriceWithSalesTaxes(TradableTransactionType transactionType, Empire empire, float quantity);

  bool TryGetReferenceName(Empire empire, out string referenceName);
}
