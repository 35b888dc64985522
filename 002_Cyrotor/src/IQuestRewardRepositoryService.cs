/*
 * Keeps army kill rewards in two ulong-keyed dictionaries and registers a named droplist against
 * an army GUID.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Collections.Generic;

public interface IQuestRewardRepositoryService : IService
{
  Dictionary<ulong, Droplist> ArmiesKillRewards { get; }

  Dictionary<ulong, IDroppableWithRewardAllocation> ArmiesKilledRewards { get; }

  void AddRewardForArmyKill(GameEntityGUID armyGUID, StaticString droplistName);
}
