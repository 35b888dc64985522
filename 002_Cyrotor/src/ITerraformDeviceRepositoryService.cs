/*
 * Repository of TerraformDevice entities that can be enumerated as devices or as ulong-keyed
 * pairs. It raises TerraformDeviceRepositoryChange, filters by empire index, and looks up or
 * unregisters entries by GameEntityGUID or by entity.
 */
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using System.Collections.Generic;

public interface ITerraformDeviceRepositoryService : IService, IEnumerable, IRepositoryService<TerraformDevice>, IEnumerable<TerraformDevice>, IEnumerable<KeyValuePair<ulong, TerraformDevice>>
{
  event EventHandler<TerraformDeviceRepositoryChangeEventArgs> TerraformDeviceRepositoryChange;

  int Count { get; }

  /// <summary>
  /// The indexer returns an IGameEntity, while TryGetValue gives the typed TerraformDevice.
  /// </summary>
  IGameEntity this[GameEntityGUID guid] { get; }

  IEnumerable<TerraformDevice> AsEnumerable(int empireIndex);

  bool Contains(GameEntityGUID guid);

  bool TryGetValue(GameEntityGUID guid, out TerraformDevice gameEntity);

  void Unregister(IGameEntity gameEntity);

  void Unregister(GameEntityGUID guid);
}
