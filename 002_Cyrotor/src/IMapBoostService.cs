/*
 * Covers map boosts across adding, spawning, seeded spawn preselection, distribution, applying a
 * boost to an army and removal. The current boosts are exposed as a dictionary keyed by ulong, and
 * a boost can be looked up by world position.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Collections.Generic;

public interface IMapBoostService : IService
{
	Dictionary<ulong, MapBoost> MapBoosts { get; }

	void AddMapBoosts(GameEntityGUID[] GUIDs, string[] mapBoostDefinitionNames, WorldPosition[] positions);

	void SpawnMapBoosts();

	/// <summary>
	/// PreselectMapBoostSpawns is the only member of this service that takes a seed.
	/// </summary>
	void PreselectMapBoostSpawns(int seed);

	void DistributeMapBoosts();

	void ApplyBoostToArmy(Army army, MapBoost boost);

	void CheckArmiesOverMapBoostAfterDistribution();

	void OrderMapBoostRemoval();

	void RemoveMapBoosts();

	MapBoost GetMapBoostAtPosition(WorldPosition position);
}
