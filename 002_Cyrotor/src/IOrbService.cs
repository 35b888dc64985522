/*
 * Service contract for the world's orbs: two events report orb changes and collections, and
 * members preselect spawn positions from a seed, distribute orbs, apply changes, collect them at a
 * position and read their value there.
 */
using Cyrotor.Unity.Framework;
using System;
using System.Collections.ObjectModel;

public interface IOrbService : IService
{
  event EventHandler<OrbChangeEventArgs> OrbChange;

  event EventHandler<OrbsCollectedEventArgs> OrbsCollected;

  ReadOnlyCollection<WorldPosition> OrbSpawns { get; }

  void PreselectOrbSpawns(int seed);

  void DistributeOrbs();

  void ApplyOrbsChange(WorldPosition[] worldPositions, int[] orbsQuantity);

  void CollectOrbsAtPosition(WorldPosition worldPosition, Army army, Empire empire);

  int GetOrbValueAtPosition(WorldPosition worldPosition);

  void RemoveSpawnTileAtWorldPosition(WorldPosition worldPosition);

  void CheckArmiesOverOrbsAfterDistribution();
}
