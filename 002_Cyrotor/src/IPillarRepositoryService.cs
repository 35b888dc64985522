/*
 * Repository of Pillar entities that can be enumerated as pillars or as ulong-keyed pairs. It
 * raises PillarRepositoryChange, filters by empire index, and looks up or unregisters entries by
 * GameEntityGUID or by entity.
 */
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using System.Collections.Generic;

public interface IPillarRepositoryService : IService, IEnumerable, IEnumerable<Pillar>, IRepositoryService<Pillar>, IEnumerable<KeyValuePair<ulong, Pillar>>
{
  event EventHandler<PillarRepositoryChangeEventArgs> PillarRepositoryChange;

  int Count { get; }

  IGameEntity this[GameEntityGUID guid] { get; }

  IEnumerable<Pillar> AsEnumerable(int empireIndex);

  bool Contains(GameEntityGUID guid);

  bool TryGetValue(GameEntityGUID guid, out Pillar gameEntity);

  void Unregister(IGameEntity gameEntity);

  void Unregister(GameEntityGUID guid);
}
