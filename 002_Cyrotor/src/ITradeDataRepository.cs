/*
 * AI data for tradables keyed by GameEntityGUID, with direct getters and Try lookups, each also in
 * a generic form constrained to AIData_Tradable subtypes.
 */
using Cyrotor.Unity.Framework;

public interface ITradeDataRepository : IService
{
  AIData_Tradable GetAIData(GameEntityGUID tradabelGuid);

  T GetAIData<T>(GameEntityGUID tradabelGuid) where T : AIData_Tradable;

  bool TryGetAIData(GameEntityGUID tradabelGuid, out AIData_Tradable aiData);

  bool TryGetAIData<T>(GameEntityGUID tradabelGuid, out T aiData) where T : AIData_Tradable;
}
