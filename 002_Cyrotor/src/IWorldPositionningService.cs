/*
 * Service for querying the World at a position. It returns terrain, biome, anomaly, river and
 * height values, looks up regions, districts, points of interest and armies, and computes
 * neighbours, distance and orientation. It also tests constructibility and tile kind. Raw byte or
 * short type ids are turned into StaticString mapping names by separate calls, and defensive tower
 * maps can be rebuilt for one MajorEmpire or for everyone.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Hybrid.World;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public interface IWorldPositionningService : IService
{
	World World { get; }

	byte GetAnomalyType(WorldPosition position);

	StaticString GetAnomalyTypeMappingName(byte terrainType);

	Army GetArmyAtPosition(WorldPosition worldPosition);

	IEnumerable<Army> GetArmiesInEncounterZone(WorldPosition attackerPosition, WorldOrientation attackDirection);

	byte GetBiomeType(WorldPosition position);

	StaticString GetBiomeTypeMappingName(byte biomeType);

	Vector2 GetDirection(WorldPosition worldPosition, WorldPosition lookAtWorldPosition);

	int GetDistance(WorldPosition left, WorldPosition right);

	District GetDistrict(WorldPosition worldPosition);

	int GetExplorationBits(WorldPosition position);

	WorldPosition GetNeighbourTile(WorldPosition worldPosition, WorldOrientation direction, int distance = 1);

	WorldPosition GetNeighbourTileFullCyclic(WorldPosition positionInWorldReference, WorldOrientation direction, int distance = 1);

	WorldOrientation GetOrientation(WorldPosition worldPosition, WorldPosition lookAtWorldPosition);

	PointOfInterest GetPointOfInterest(WorldPosition worldPosition);

	Region GetRegion(WorldPosition position);

	Region GetRegion(int regionIndex);

	short GetRegionIndex(WorldPosition position);

	short GetRiverId(WorldPosition position);

	WorldRiver GetRiver(short riverId);

	StaticString GetRiverTypeMappingName(short riverId);

	byte GetTerrainType(WorldPosition position);

	sbyte GetTerrainHeight(WorldPosition position);

	StaticString GetTerrainTypeMappingName(byte terrainType);

	bool HasRidge(WorldPosition position);

	/// <summary>
	/// targetList is passed by ref, so the implementation may fill the caller's list or replace it.
	/// The bool result is returned separately from the list.
	/// </summary>
	bool TryGetListOfTargetInRange(Army inputArmy, int targetEmpireIndex, bool addPointsOfInterest, int regionRestriction, ref List<IWorldPositionable> targetList);

	bool IsExtensionConstructible(WorldPosition worldPosition, bool instant = false);

	/// <summary>
	/// bits defaults to 0 here and in the other constructibility and exploitability checks, so a
	/// caller without a bit mask can leave it out.
	/// </summary>
	bool IsConstructible(WorldPosition position, int bits = 0);

	bool IsConstructible(WorldPosition position, StaticString pointOfInterestTemplateProperty, int bits = 0);

	bool IsWaterTile(WorldPosition position);

	bool IsOceanTile(WorldPosition position);

	bool IsFrozenWaterTile(WorldPosition position);

	bool IsForestTile(WorldPosition position);

	bool ContainsTerrainTag(WorldPosition position, string tag);

	bool HasRetaliationFor(WorldPosition position, Empire empire = null);

	bool IsExploitable(WorldPosition position, int bits = 0);

	void RefreshDefensiveTowerMap(MajorEmpire empire);

	void RefreshDefensiveTowerMapForEveryone();
}
