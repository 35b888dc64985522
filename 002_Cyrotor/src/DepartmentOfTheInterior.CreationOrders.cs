/*
 * Builds cities, camps and district improvements from creation orders. Each preprocessor checks an
 * order against the world, rejects it by returning false, and otherwise fills it with fresh entity
 * GUIDs and tile data such as terrain, biome, anomaly and river names. Each processor then builds
 * entities from that data and registers them with GameEntityRepositoryService. A city's processor
 * relies on its preprocessor having run first, because it skips the order when the city GUID is
 * still Zero. The city and docks paths also post OrderUpdateCadastralMap orders through the server
 * controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Utilities.Maps;
using Cyrotor.Xml.Serialization;

public partial class DepartmentOfTheInterior : Agency, IXmlSerializable
{
	/// <summary>
	/// Creates a camp for an existing city at the order's position and finishes in one step, since
	/// the coroutine yields nothing before ending. The camp and district GUIDs come from the order,
	/// while the tile names for each district are looked up from the map here rather than taken
	/// from the order. Entities are registered only after the camp and all its districts are linked
	/// to the city.
	/// </summary>
	private IEnumerator CreateCampProcessor(OrderCreateCamp order)
	{
		City city = GetCity(order.CityGUID);
		District districtToRemove = null;
		// Only the first exploitation district at the camp's position is replaced; the break stops
		// the search there.
		for (int i = 0; i < city.Districts.Count; i++)
		{
			if (city.Districts[i].WorldPosition == order.WorldPosition && city.Districts[i].Type == DistrictType.Exploitation)
			{
				districtToRemove = city.Districts[i];
				break;
			}
		}
		if (districtToRemove != null)
		{
			// The district is unregistered and detached from the city before it is disposed, so
			// neither the repository nor the city still lists it.
			GameEntityRepositoryService.Unregister(districtToRemove);
			city.RemoveDistrict(districtToRemove);
			districtToRemove.Dispose();
		}
		Camp camp = CreateCamp(order.CampGUID, city.GUID, city.Empire, order.WorldPosition);
		for (int j = 0; j < order.DistrictsData.Length; j++)
		{
			GameEntityGUID gameEntityGUID = order.DistrictsData[j].GameEntityGUID;
			WorldPosition worldPosition = order.DistrictsData[j].WorldPosition;
			DistrictType districtType = order.DistrictsData[j].DistrictType;
			byte terrainType = WorldPositionningService.GetTerrainType(worldPosition);
			StaticString terrainTypeName = WorldPositionningService.GetTerrainTypeMappingName(terrainType);
			byte biomeType = WorldPositionningService.GetBiomeType(worldPosition);
			StaticString biomeTypeName = WorldPositionningService.GetBiomeTypeMappingName(biomeType);
			byte anomalyType = WorldPositionningService.GetAnomalyType(worldPosition);
			StaticString anomalyTypeName = WorldPositionningService.GetAnomalyTypeMappingName(anomalyType);
			short riverId = WorldPositionningService.GetRiverId(worldPosition);
			StaticString riverTypeName = WorldPositionningService.GetRiverTypeMappingName(riverId);
			District district = CreateDistrict(gameEntityGUID, worldPosition, districtType, terrainTypeName, biomeTypeName, anomalyTypeName, riverTypeName);
			// Each district is linked three ways: its City reference, a child of the city, and a
			// member of the camp. It is refreshed only after that linking.
			district.City = city;
			city.AddChild(district);
			camp.AddDistrict(district);
			district.Refresh(false);
		}
		// The camp is refreshed after all its districts are added. city.Camp is set before
		// UpdatePointOfInterestImprovement so that call receives the camp through the city.
		camp.Refresh(false);
		city.Camp = camp;
		UpdatePointOfInterestImprovement(city.Camp);
		GameEntityRepositoryService.Register((IGameEntity)(object)camp);
		for (int k = 0; k < camp.Districts.Count; k++)
		{
			GameEntityRepositoryService.Register((IGameEntity)(object)camp.Districts[k]);
		}
		yield break;
	}

	/// <summary>
	/// Rejects the order if the region already has a city or the tile is not constructible for this
	/// empire. Otherwise it fills the order with everything CreateCityProcessor needs and posts a
	/// proxy cadastral map update for the new city.
	/// </summary>
	private bool CreateCityPreprocessor(OrderCreateCity order)
	{
		Region region = WorldPositionningService.GetRegion(order.WorldPosition);
		if (region.City != null)
		{
			Diagnostics.LogError("Skipping city creation process because there is already a city in this region.");
			return false;
		}
		// One bit per empire index, so empire index 3 gives a mask of 8.
		int empireMask = 1 << order.EmpireIndex;
		if (!WorldPositionningService.IsConstructible(order.WorldPosition, WorldPositionning.PreventsDistrictTypeCenterConstruction, empireMask))
		{
			Diagnostics.LogError("Skipping city creation process because world position is not constructible.");
			return false;
		}
		// Three GUIDs are generated: the city, its centre district, and its militia.
		order.GameEntityGUID = GameEntityRepositoryService.GenerateGUID();
		order.DistrictEntityGUID = GameEntityRepositoryService.GenerateGUID();
		order.MilitiaEntityGUID = GameEntityRepositoryService.GenerateGUID();
		byte terrainType = WorldPositionningService.GetTerrainType(order.WorldPosition);
		order.TerrainTypeName = WorldPositionningService.GetTerrainTypeMappingName(terrainType);
		byte biomeType = WorldPositionningService.GetBiomeType(order.WorldPosition);
		order.BiomeTypeName = WorldPositionningService.GetBiomeTypeMappingName(biomeType);
		byte anomalyType = WorldPositionningService.GetAnomalyType(order.WorldPosition);
		order.AnomalyTypeName = WorldPositionningService.GetAnomalyTypeMappingName(anomalyType);
		short riverId = WorldPositionningService.GetRiverId(order.WorldPosition);
		order.RiverTypeName = WorldPositionningService.GetRiverTypeMappingName(riverId);
		// Descriptor slot i holds the neighbour in WorldOrientation i. Slots for invalid tiles,
		// tiles in another region or unexploitable tiles keep a Zero GUID, which
		// CreateCityProcessor treats as "no district".
		int neighbourCount = 6;
		order.DistrictDescriptors = new OrderCreateCity.DistrictDescriptor[neighbourCount];
		for (int i = 0; i < neighbourCount; i++)
		{
			WorldPosition neighbourTile = WorldPositionningService.GetNeighbourTile(order.WorldPosition, (WorldOrientation)i, 1);
			if (!neighbourTile.IsValid)
			{
				order.DistrictDescriptors[i].GameEntityGUID = GameEntityGUID.Zero;
				continue;
			}
			int regionIndex = WorldPositionningService.GetRegionIndex(neighbourTile);
			if (region.Index != regionIndex)
			{
				order.DistrictDescriptors[i].GameEntityGUID = GameEntityGUID.Zero;
				continue;
			}
			bool isExploitable = WorldPositionningService.IsExploitable(neighbourTile, 0);
			if (!isExploitable)
			{
				order.DistrictDescriptors[i].GameEntityGUID = GameEntityGUID.Zero;
				continue;
			}
			order.DistrictDescriptors[i].GameEntityGUID = GameEntityRepositoryService.GenerateGUID();
			order.DistrictDescriptors[i].WorldPosition = neighbourTile;
			order.DistrictDescriptors[i].DistrictType = DistrictType.Exploitation;
			terrainType = WorldPositionningService.GetTerrainType(neighbourTile);
			order.DistrictDescriptors[i].TerrainTypeName = WorldPositionningService.GetTerrainTypeMappingName(terrainType);
			anomalyType = WorldPositionningService.GetAnomalyType(neighbourTile);
			order.DistrictDescriptors[i].AnomalyTypeName = WorldPositionningService.GetAnomalyTypeMappingName(anomalyType);
			biomeType = WorldPositionningService.GetBiomeType(neighbourTile);
			order.DistrictDescriptors[i].BiomeTypeName = WorldPositionningService.GetBiomeTypeMappingName(biomeType);
			riverId = WorldPositionningService.GetRiverId(neighbourTile);
			order.DistrictDescriptors[i].RiverTypeName = WorldPositionningService.GetRiverTypeMappingName(riverId);
		}
		// Free improvements are available elements in the city improvement category that carry
		// TagFree. An element is kept unless its prerequisite check reports Discard, so other
		// failure flags do not exclude it.
		List<OrderCreateCity.FreeCityImprovement> freeCityImprovements = new List<OrderCreateCity.FreeCityImprovement>();
		DepartmentOfIndustry empireDepartmentOfIndustry = this.Empire.GetAgency<DepartmentOfIndustry>();
		IEnumerable<DepartmentOfIndustry.ConstructibleElement> availableConstructibleElementsAsEnumerable = empireDepartmentOfIndustry.ConstructibleElementDatabase.GetAvailableConstructibleElementsAsEnumerable();
		List<StaticString> failureFlags = new List<StaticString>();
		foreach (DepartmentOfIndustry.ConstructibleElement constructibleElement in availableConstructibleElementsAsEnumerable)
		{
			if (constructibleElement.Category == CityImprovementDefinition.ReadOnlyCategory && constructibleElement.Tags.Contains(ConstructibleElement.TagFree))
			{
				// The flag list is reused for every element, so it is cleared before each check.
				failureFlags.Clear();
				DepartmentOfTheTreasury.CheckConstructiblePrerequisites(this.Empire, constructibleElement, ref failureFlags, ConstructionFlags.Prerequisite);
				if (!failureFlags.Contains(ConstructionFlags.Discard))
				{
					OrderCreateCity.FreeCityImprovement freeCityImprovement = new OrderCreateCity.FreeCityImprovement
					{
						GameEntityGUID = GameEntityRepositoryService.GenerateGUID(),
						FreeCityImprovementName = constructibleElement.Name
					};
					freeCityImprovements.Add(freeCityImprovement);
				}
			}
		}
		order.FreeCityImprovements = freeCityImprovements.ToArray();
		// The proxy update is keyed to the newly generated city GUID and the city's tile, using
		// ground movement capacity.
		OrderUpdateCadastralMap orderUpdateCadastralMap = new OrderUpdateCadastralMap(order.EmpireIndex);
		orderUpdateCadastralMap.CityGameEntityGUID = order.GameEntityGUID;
		orderUpdateCadastralMap.Operation = CadastralMapOperation.Proxy;
		orderUpdateCadastralMap.PathfindingMovementCapacity = PathfindingMovementCapacity.Ground;
		orderUpdateCadastralMap.WorldPosition = order.WorldPosition;
		((Empire)(object)this.Empire).PlayerControllers.Server.PostOrder(orderUpdateCadastralMap);
		return true;
	}

	/// <summary>
	/// A Zero city GUID means the order was never filled in, so it is logged and nothing is built.
	/// Otherwise the processor builds the city and one district for each non-Zero descriptor. It
	/// then adds the city and registers the city, every district it holds, and the militia if one
	/// exists. Next it binds the region's minor empire, adds free improvements, and sets the
	/// starting population.
	/// </summary>
	private IEnumerator CreateCityProcessor(OrderCreateCity order)
	{
		if (order.GameEntityGUID == GameEntityGUID.Zero)
		{
			Diagnostics.LogError("Skipping city creation process because the game entity guid is null.");
		}
		else
		{
			// The centre district and militia GUIDs from the preprocessor are passed here, so the
			// created city already holds them.
			City city = CreateCity(order.GameEntityGUID, order.WorldPosition, order.DistrictEntityGUID, order.MilitiaEntityGUID, order.TerrainTypeName, order.BiomeTypeName, order.AnomalyTypeName, order.RiverTypeName);
			for (int i = 0; i < order.DistrictDescriptors.Length; i++)
			{
				if (!(order.DistrictDescriptors[i].GameEntityGUID == GameEntityGUID.Zero))
				{
					District tile = CreateDistrict(order.DistrictDescriptors[i].GameEntityGUID, order.DistrictDescriptors[i].WorldPosition, order.DistrictDescriptors[i].DistrictType, order.DistrictDescriptors[i].TerrainTypeName, order.DistrictDescriptors[i].BiomeTypeName, order.DistrictDescriptors[i].AnomalyTypeName, order.DistrictDescriptors[i].RiverTypeName);
					city.AddDistrict(tile);
				}
			}
			// The build queue is attached before AddCity, so the city has a queue when it joins
			// the empire.
			DepartmentOfIndustry departmentOfIndustry = this.Empire.GetAgency<DepartmentOfIndustry>();
			if (departmentOfIndustry != null)
			{
				departmentOfIndustry.AddQueueTo(city);
			}
			AddCity(city, true);
			GameEntityRepositoryService.Register((IGameEntity)(object)city);
			// This loop covers every district in city.Districts, including any that CreateCity
			// placed there itself.
			for (int tileIndex = 0; tileIndex < city.Districts.Count; tileIndex++)
			{
				GameEntityRepositoryService.Register((IGameEntity)(object)city.Districts[tileIndex]);
			}
			if (city.Militia != null)
			{
				GameEntityRepositoryService.Register((IGameEntity)(object)city.Militia);
			}
			BindMinorFactionToCity(city, city.Region.MinorEmpire);
			// Free improvements whose names no longer resolve in the database are skipped
			// silently. A null result from CreateCityImprovement is also skipped.
			if (order.FreeCityImprovements != null)
			{
				for (int i = 0; i < order.FreeCityImprovements.Length; i++)
				{
					if (!departmentOfIndustry.ConstructibleElementDatabase.TryGetValue(order.FreeCityImprovements[i].FreeCityImprovementName, out var constructibleElement))
					{
						continue;
					}
					CityImprovement cityImprovement = CreateCityImprovement(constructibleElement, order.FreeCityImprovements[i].GameEntityGUID);
					if (cityImprovement != null)
					{
						AddCityImprovement(city, cityImprovement);
					}
				}
			}
			// The starting population is the empire's settler population value.
			// ForceGrowthToCurrentPopulation runs after the refresh, so it works on the refreshed
			// values.
			float settlerPopulation = ((Empire)(object)this.Empire).GetPropertyValue(SimulationProperties.PopulationAmountContainedBySettler);
			city.SetPropertyBaseValue(SimulationProperties.Population, settlerPopulation);
			city.Refresh(true);
			ForceGrowthToCurrentPopulation(city, 0f);
			UpdatePointOfInterestImprovement(city);
			// Approval is refreshed last, once the city, its districts and its improvements are
			// all in place.
			DepartmentOfHealth departmentOfHealth = this.Empire.GetAgency<DepartmentOfHealth>();
			if (departmentOfHealth != null)
			{
				departmentOfHealth.RefreshApprovalStatus();
			}
		}
		yield break;
	}

	/// <summary>
	/// Checks that the target is a city and that the position holds either an exploitation district
	/// of that city or the city's camp. When the camp is being improved, it plans how its standard
	/// units move out into new armies. It then reads the improvement definition and fills in the
	/// district type, migration resource, and any extension districts.
	/// </summary>
	private bool CreateDistrictImprovementPreprocessor(OrderCreateDistrictImprovement order)
	{
		IGameEntity gameEntity = null;
		if (!GameEntityRepositoryService.TryGetValue(order.CityGameEntityGUID, out gameEntity))
		{
			Diagnostics.LogError("Order preprocessing failed because the target game entity is not valid.");
			return false;
		}
		City city = gameEntity as City;
		if (city == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the target game entity does not convert to a city.");
			return false;
		}
		// This finds the first district of the city at the order's position, or null.
		District district = city.Districts.FirstOrDefault((District iterator) => iterator.WorldPosition == order.WorldPosition);
		if (district == null && (city.Camp == null || city.Camp.WorldPosition != order.WorldPosition))
		{
			Diagnostics.LogError("Order preprocessing failed because the target district cannot be located.");
			return false;
		}
		// Together with the check above, only two cases get past here: an exploitation district at
		// the position, or the camp's tile.
		if (district == null || district.Type != DistrictType.Exploitation)
		{
			if (city.Camp == null || city.Camp.WorldPosition != order.WorldPosition)
			{
				Diagnostics.LogWarning("Order preprocessing failed because the target district is not an exploitation.");
				return false;
			}
		}
		List<OrderCreateDistrictImprovement.CampGarrisonTransferData> campTransferData = new List<OrderCreateDistrictImprovement.CampGarrisonTransferData>();
		Camp camp = city.Camp;
		// The garrison is moved out only when the camp itself is the target and it holds at least
		// one standard unit.
		if (camp != null && camp.WorldPosition == order.WorldPosition && city.Camp.StandardUnits.Count > 0)
		{
			GameEntityGUID[] unitGUIDs = new GameEntityGUID[camp.StandardUnits.Count];
			for (int i = 0; i < unitGUIDs.Length; i++)
			{
				unitGUIDs[i] = camp.StandardUnits[i].GUID;
			}
			// A non-positive slot count would leave no room in any army, so the order is rejected.
			int maximumUnitsPerArmy = (int)((Empire)(object)this.Empire).GetPropertyValue(SimulationProperties.ArmyUnitSlot);
			if (maximumUnitsPerArmy <= 0)
			{
				Diagnostics.LogWarning("The maximum number Of units per army doesn't allow for transfer.");
				return false;
			}
			// The search starts at the camp tile and may grow once into a larger area.
			// initialIndex carries over between armies, so each army takes the next unused tile.
			// For example, 7 units with 3 slots form armies of 3, 3 and 1 on three different
			// tiles.
			WorldArea initialArea = new WorldArea(new WorldPosition[1] { camp.WorldPosition });
			int initialIndex = 0;
			int remainingGrowths = 1;
			int transferredCount = 0;
			while (transferredCount < unitGUIDs.Length)
			{
				// The army size is the smaller of the units remaining and the slot limit.
				int armyUnitCount = unitGUIDs.Length - transferredCount;
				if (armyUnitCount > maximumUnitsPerArmy)
				{
					armyUnitCount = maximumUnitsPerArmy;
				}
				WorldPosition candidatePosition = WorldPosition.Invalid;
				WorldPosition fallbackPosition = WorldPosition.Invalid;
				bool isValidPosition = false;
				IPathfindingService service = Game.Services.GetService<IPathfindingService>();
				GridMap<Army> armiesMap = ((!(Game != null)) ? null : (Game.World.Atlas.GetMap((string)WorldAtlas.Maps.Armies) as GridMap<Army>));
				while (true)
				{
					// When every tile in the area has been tried, the area grows once. If it has
					// no tile left after that, the search gives up with Invalid.
					if (initialIndex >= initialArea.WorldPositions.Count)
					{
						if (remainingGrowths-- > 0)
						{
							initialArea = initialArea.Grow(WorldPositionningService.World.WorldParameters);
						}
						if (initialIndex >= initialArea.WorldPositions.Count)
						{
							candidatePosition = WorldPosition.Invalid;
							break;
						}
					}
					candidatePosition = initialArea.WorldPositions[initialIndex++];
					isValidPosition = candidatePosition.IsValid;
					// Tiles already holding an army are skipped immediately.
					if (isValidPosition && armiesMap != null)
					{
						Army army = armiesMap.GetValue(candidatePosition);
						if (army != null)
						{
							isValidPosition = false;
							continue;
						}
					}
					// Tiles outside the camp's city region are never accepted, not even as a
					// fallback.
					if (camp.City.Region != WorldPositionningService.GetRegion(candidatePosition))
					{
						isValidPosition = false;
					}
					else if (isValidPosition && service != null)
					{
						// A tile is accepted if ground units can stop on it and can move onto it
						// from the camp tile; the camp tile itself needs no transition check. The
						// first rejected tile that is passable and reachable becomes the fallback.
						bool isStopableAndPassable = service.IsTileStopableAndPassable(candidatePosition, PathfindingMovementCapacity.Ground, PathfindingFlags.IgnoreFogOfWar);
						bool isTransitionPassable = service.IsTransitionPassable(camp.WorldPosition, candidatePosition, PathfindingMovementCapacity.Ground, PathfindingFlags.None);
						if (!isStopableAndPassable || (camp.WorldPosition != candidatePosition && !isTransitionPassable))
						{
							isValidPosition = false;
							if (!fallbackPosition.IsValid && service.IsTilePassable(candidatePosition, PathfindingMovementCapacity.Ground, PathfindingFlags.IgnoreFogOfWar) && service.IsTransitionPassable(camp.WorldPosition, candidatePosition, PathfindingMovementCapacity.Ground, PathfindingFlags.None))
							{
								fallbackPosition = candidatePosition;
							}
						}
					}
					if (isValidPosition)
					{
						break;
					}
				}
				if (!isValidPosition)
				{
					candidatePosition = WorldPosition.Invalid;
				}
				// The fallback is used only when no fully valid tile was found.
				if (!candidatePosition.IsValid && fallbackPosition.IsValid)
				{
					candidatePosition = fallbackPosition;
				}
				// Each record takes the next armyUnitCount GUIDs from the camp's unit list and
				// gets a fresh army GUID. WorldPositionToArmy is set to Invalid.
				if (candidatePosition.IsValid)
				{
					OrderCreateDistrictImprovement.CampGarrisonTransferData transferData = default(OrderCreateDistrictImprovement.CampGarrisonTransferData);
					transferData.ArmyGUID = GameEntityRepositoryService.GenerateGUID();
					transferData.UnitsGUIDs = new GameEntityGUID[armyUnitCount];
					Array.Copy(unitGUIDs, transferredCount, transferData.UnitsGUIDs, 0, armyUnitCount);
					transferData.WorldPosition = candidatePosition;
					transferData.WorldPositionToArmy = WorldPosition.Invalid;
					campTransferData.Add(transferData);
					transferredCount += armyUnitCount;
					continue;
				}
				// If no tile is found, the loop stops. Units not yet assigned get no transfer
				// record, and the order is still processed.
				break;
			}
		}
		order.CampTransferData = campTransferData.ToArray();
		// Improving the camp tile needs an extra GUID, stored in ExploitationFromCampGUID.
		if (camp != null && camp.WorldPosition == order.WorldPosition)
		{
			order.ExploitationFromCampGUID = GameEntityRepositoryService.GenerateGUID();
		}
		// If the constructible element cannot be resolved, the method falls through and returns
		// false.
		if (departmentOfIndustry != null && departmentOfIndustry.ConstructibleElementDatabase.TryGetValue(order.ConstructibleElementName, out var constructibleElement))
		{
			DistrictImprovementDefinition districtImprovementDefinition = (object)constructibleElement as DistrictImprovementDefinition;
			if (districtImprovementDefinition == null)
			{
				Diagnostics.LogError("Order preprocessing failed because the constructible element does not correspond to a district improvement.");
				return false;
			}
			order.DistrictType = districtImprovementDefinition.DistrictType;
			order.ResourceOnMigration = (StaticString)districtImprovementDefinition.ResourceOnMigration;
			switch (districtImprovementDefinition.DistrictType)
			{
			case DistrictType.Improvement:
				{
					// Docks also post a water Connect cadastral update at the improvement's tile.
					if (order.ConstructibleElementName == (StaticString)"DistrictImprovementDocks")
					{
						OrderUpdateCadastralMap orderUpdateCadastralMap = new OrderUpdateCadastralMap(this.Empire.Index, city, PathfindingMovementCapacity.Water, CadastralMapOperation.Connect);
						orderUpdateCadastralMap.WorldPosition = order.WorldPosition;
						((Empire)(object)this.Empire).PlayerControllers.Server.PostOrder(orderUpdateCadastralMap);
					}
					break;
				}
			// An extension adds an exploitation descriptor for each of the six neighbours of the
			// improvement tile that qualifies. A neighbour qualifies if it is valid, not already a
			// district of this city, in the city's region, exploitable, and not the camp tile.
			case DistrictType.Extension:
			{
				List<OrderCreateDistrictImprovement.DistrictTypeExploitationDescriptor> exploitationDescriptors = new List<OrderCreateDistrictImprovement.DistrictTypeExploitationDescriptor>();
				int cityRegionIndex = WorldPositionningService.GetRegionIndex(city.WorldPosition);
				for (int j = 0; j < 6; j++)
				{
					WorldPosition neighbourWorldPosition = WorldPositionningService.GetNeighbourTile(order.WorldPosition, (WorldOrientation)j, 1);
					if (!neighbourWorldPosition.IsValid || city.Districts.Any((District iterator) => iterator.WorldPosition == neighbourWorldPosition))
					{
						continue;
					}
					int regionIndex = WorldPositionningService.GetRegionIndex(neighbourWorldPosition);
					if (regionIndex != cityRegionIndex)
					{
						continue;
					}
					bool isExploitable = WorldPositionningService.IsExploitable(neighbourWorldPosition, 0);
					if (!isExploitable || (city.Camp != null && city.Camp.WorldPosition == neighbourWorldPosition))
					{
						continue;
					}
					OrderCreateDistrictImprovement.DistrictTypeExploitationDescriptor descriptor = default(OrderCreateDistrictImprovement.DistrictTypeExploitationDescriptor);
					descriptor.GameEntityGUID = GameEntityRepositoryService.GenerateGUID();
					descriptor.WorldPosition = neighbourWorldPosition;
					byte terrainType = WorldPositionningService.GetTerrainType(neighbourWorldPosition);
					StaticString terrainTypeMappingName = WorldPositionningService.GetTerrainTypeMappingName(terrainType);
					descriptor.TerrainTypeName = (string)terrainTypeMappingName;
					byte anomalyType = WorldPositionningService.GetAnomalyType(neighbourWorldPosition);
					StaticString anomalyTypeMappingName = WorldPositionningService.GetAnomalyTypeMappingName(anomalyType);
					descriptor.AnomalyTypeName = (string)anomalyTypeMappingName;
					byte biomeType = WorldPositionningService.GetBiomeType(neighbourWorldPosition);
					StaticString biomeTypeMappingName = WorldPositionningService.GetBiomeTypeMappingName(biomeType);
					descriptor.BiomeTypeName = (string)biomeTypeMappingName;
					short riverId = WorldPositionningService.GetRiverId(neighbourWorldPosition);
					StaticString riverTypeMappingName = WorldPositionningService.GetRiverTypeMappingName(riverId);
					descriptor.RiverTypeName = (string)riverTypeMappingName;
					exploitationDescriptors.Add(descriptor);
				}
				order.DistrictTypeExploitationDescriptors = exploitationDescriptors.ToArray();
				break;
			}
			// Centre districts and any other district type are rejected.
			case DistrictType.Center:
			default:
				Diagnostics.LogError("Order preprocessing failed because the district type is not valid (district type: '{0}').", districtImprovementDefinition.DistrictType.ToString());
				return false;
			}
			return true;
		}
		return false;
	}
}
