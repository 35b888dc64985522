/*
 * Repository of Quest entities that can be enumerated as quests or as ulong-keyed pairs, with a
 * change event, per-empire filtering and lookups by GUID. It also resolves a quest GUID to its
 * Empire.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using System.Collections.Generic;

public interface IQuestRepositoryService : IService, IEnumerable, IEnumerable<Quest>, IRepositoryService<Quest>, IEnumerable<KeyValuePair<ulong, Quest>>
{
  event EventHandler<QuestRepositoryChangeEventArgs> QuestRepositoryChange;

  int Count { get; }

  IGameEntity this[GameEntityGUID guid] { get; }

  IEnumerable<Quest> AsEnumerable(int empireIndex);

  bool Contains(GameEntityGUID guid);

  Empire GetEmpireForQuest(GameEntityGUID questGuid);

  /// <summary>
  /// Unlike the GUID lookups, this one is keyed by quest name together with empire index.
  /// </summary>
  QuestBehaviour GetQuestBehaviour(StaticString questName, int empireIndex);

  bool TryGetValue(GameEntityGUID guid, out Quest gameEntity);

  void Unregister(IGameEntity gameEntity);

  void Unregister(GameEntityGUID guid);
}
