using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The department of the interior's processors of the orders that found a city with a settler,
/// move workers between jobs, finish a district improvement, rename a region or an army, move a
/// city's dry dock and connect a city to the cadastral map.
/// </summary>
public partial class DepartmentOfTheInterior
{
	/// <summary>
	/// A settler army of the empire, out of battle, founds a city where it stands when the region
	/// can be colonized there; the city's GUIDs, districts and free improvements are chosen as for
	/// OrderCreateCity, and the settler that founds it is named.
	/// </summary>
	private bool ColonizePreprocessor(OrderColonize order)
	{
		Army army = this.GetOrderArmy(order.ArmyGuid);
		if (army == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the army is not an army of the empire.");
			return false;
		}
		if (army.IsInEncounter)
		{
			Diagnostics.LogError("Order preprocessing failed because the army is locked in a battle.");
			return false;
		}
		StaticString ability = (order is OrderResettle) ? UnitAbility.ReadonlyResettle : UnitAbility.ReadonlyColonize;
		Unit settler = army.StandardUnits.FirstOrDefault((Unit unit) => unit.CheckUnitAbility(ability, -1));
		if (settler == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the army has no unit that can colonize.");
			return false;
		}
		if (!this.CanColonizeRegion(army.WorldPosition, null, false))
		{
			return false;
		}
		OrderCreateCity orderCreateCity = new OrderCreateCity(order.EmpireIndex, army.WorldPosition);
		if (!this.CreateCityPreprocessor(orderCreateCity))
		{
			return false;
		}
		order.SettlerGUID = settler.GUID;
		order.CityGUID = orderCreateCity.GameEntityGUID;
		order.DistrictEntityGUID = orderCreateCity.DistrictEntityGUID;
		order.MilitiaEntityGUID = orderCreateCity.MilitiaEntityGUID;
		order.TerrainTypeName = orderCreateCity.TerrainTypeName;
		order.BiomeTypeName = orderCreateCity.BiomeTypeName;
		order.AnomalyTypeName = orderCreateCity.AnomalyTypeName;
		order.RiverTypeName = orderCreateCity.RiverTypeName;
		order.DistrictDescriptors = orderCreateCity.DistrictDescriptors;
		order.FreeCityImprovements = new List<OrderCreateCity.FreeCityImprovement>(orderCreateCity.FreeCityImprovements);
		return true;
	}

	/// <summary>
	/// The city is created where the army stands, and the settler is spent: it leaves the army,
	/// which is removed when nothing is left in it.
	/// </summary>
	private IEnumerator ColonizeProcessor(OrderColonize order)
	{
		Army army = this.GetOrderArmy(order.ArmyGuid);
		if (army == null)
		{
			Diagnostics.LogError("Skipping colonization process because the army is not valid.");
			yield break;
		}
		OrderCreateCity orderCreateCity = new OrderCreateCity(order.EmpireIndex, army.WorldPosition);
		orderCreateCity.GameEntityGUID = order.CityGUID;
		orderCreateCity.DistrictEntityGUID = order.DistrictEntityGUID;
		orderCreateCity.MilitiaEntityGUID = order.MilitiaEntityGUID;
		orderCreateCity.TerrainTypeName = order.TerrainTypeName;
		orderCreateCity.BiomeTypeName = order.BiomeTypeName;
		orderCreateCity.AnomalyTypeName = order.AnomalyTypeName;
		orderCreateCity.RiverTypeName = order.RiverTypeName;
		orderCreateCity.DistrictDescriptors = order.DistrictDescriptors ?? new OrderCreateCity.DistrictDescriptor[0];
		orderCreateCity.FreeCityImprovements = (order.FreeCityImprovements != null) ? order.FreeCityImprovements.ToArray() : null;
		IEnumerator creation = this.CreateCityProcessor(orderCreateCity);
		while (creation.MoveNext())
		{
			yield return creation.Current;
		}
		Unit settler = army.StandardUnits.FirstOrDefault((Unit unit) => unit.GUID == order.SettlerGUID);
		if (settler != null)
		{
			army.RemoveUnit(settler);
			this.GameEntityRepositoryService.Unregister(settler);
			settler.Dispose();
		}
		if (army.IsEmpty)
		{
			base.Empire.GetAgency<DepartmentOfDefense>().RemoveArmy(army);
		}
		else
		{
			army.Refresh(false);
		}
	}

	/// <summary>
	/// Workers move between two jobs of a city of the empire, never more than the first job has;
	/// the server writes the two jobs' counts after the move.
	/// </summary>
	private bool MovePopulationPreprocessor(OrderMovePopulation order)
	{
		City city = this.GetCity(order.CityGUID);
		if (city == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the target game entity is not a city of the empire.");
			return false;
		}
		if (!DepartmentOfTheInterior.WorkerPopulationNames.Contains(order.FromPropertyName) || !DepartmentOfTheInterior.WorkerPopulationNames.Contains(order.ToPropertyName))
		{
			Diagnostics.LogError("Order preprocessing failed because '{0}' or '{1}' is not a worker population.", new object[]
			{
				order.FromPropertyName,
				order.ToPropertyName
			});
			return false;
		}
		float from = city.GetPropertyBaseValue(order.FromPropertyName);
		if (order.MovedAmount <= 0 || from < order.MovedAmount)
		{
			Diagnostics.LogError("Order preprocessing failed because the city cannot move {0} workers.", new object[]
			{
				order.MovedAmount
			});
			return false;
		}
		order.FinalFromValue = (int)from - order.MovedAmount;
		order.FinalToValue = (int)city.GetPropertyBaseValue(order.ToPropertyName) + order.MovedAmount;
		return true;
	}

	private IEnumerator MovePopulationProcessor(OrderMovePopulation order)
	{
		City city = this.GetCity(order.CityGUID);
		if (city == null)
		{
			Diagnostics.LogError("Skipping population move because the city is not valid.");
			yield break;
		}
		city.SetPropertyBaseValue(order.FromPropertyName, order.FinalFromValue);
		city.SetPropertyBaseValue(order.ToPropertyName, order.FinalToValue);
		city.Refresh(false);
		if (this.PopulationRepartitionChanged != null)
		{
			this.PopulationRepartitionChanged(this, new PopulationRepartitionEventArgs(city));
		}
		if (this.EventService != null)
		{
			this.EventService.Notify(new EventTutorialWorkerDragged(base.Empire, order.FromPropertyName, order.ToPropertyName));
		}
	}

	/// <summary>
	/// The improvement is built on the district: on the camp tile, the camp's units first leave as
	/// the armies the order names and the camp gives way to an exploitation; an extension claims
	/// the exploitations the order describes around it.
	/// </summary>
	private IEnumerator CreateDistrictImprovementProcessor(OrderCreateDistrictImprovement order)
	{
		City city = this.GetCity(order.CityGameEntityGUID);
		ConstructibleElement constructibleElement = null;
		if (city == null || this.departmentOfIndustry == null || !this.departmentOfIndustry.ConstructibleElementDatabase.TryGetValue(order.ConstructibleElementName, out constructibleElement))
		{
			Diagnostics.LogError("Skipping district improvement process because the city or the improvement is not valid.");
			yield break;
		}
		if (city.Camp != null && city.Camp.WorldPosition == order.WorldPosition)
		{
			this.TransferCampGarrison(city.Camp, order.CampTransferData);
			this.RemoveCamp(city);
			District exploitation = this.CreateDistrictAt(order.ExploitationFromCampGUID, order.WorldPosition);
			city.AddDistrict(exploitation);
			this.GameEntityRepositoryService.Register(exploitation);
		}
		District district = city.Districts.FirstOrDefault((District match) => match.WorldPosition == order.WorldPosition);
		if (district == null)
		{
			Diagnostics.LogError("Skipping district improvement process because the district cannot be located.");
			yield break;
		}
		if (order.DistrictType == DistrictType.Extension)
		{
			this.ExtendCityAt(city, district);
		}
		else
		{
			DepartmentOfTheInterior.ApplyDistrictType(district, order.DistrictType, null);
		}
		if (constructibleElement.Descriptors != null)
		{
			for (int index = 0; index < constructibleElement.Descriptors.Length; index++)
			{
				district.AddDescriptor(constructibleElement.Descriptors[index], false);
			}
		}
		district.Refresh(false);
		if (order.DistrictTypeExploitationDescriptors != null)
		{
			for (int index = 0; index < order.DistrictTypeExploitationDescriptors.Length; index++)
			{
				OrderCreateDistrictImprovement.DistrictTypeExploitationDescriptor descriptor = order.DistrictTypeExploitationDescriptors[index];
				District exploitation = this.CreateDistrict(descriptor.GameEntityGUID, descriptor.WorldPosition, DistrictType.Exploitation, descriptor.TerrainTypeName, descriptor.BiomeTypeName, descriptor.AnomalyTypeName, descriptor.RiverTypeName);
				city.AddDistrict(exploitation);
				this.GameEntityRepositoryService.Register(exploitation);
			}
		}
		city.Refresh(true);
		this.UpdatePointOfInterestImprovement(city);
	}

	/// <summary>
	/// A region is renamed only by the empire it belongs to, and only to a name that is not blank.
	/// </summary>
	private bool ChangeRegionUserDefinedNamePreprocessor(OrderChangeRegionUserDefinedName order)
	{
		Region region = this.WorldPositionningService.GetRegion(order.RegionIndex);
		if (region == null || !region.BelongToEmpire(base.Empire.Index))
		{
			Diagnostics.LogError("Order preprocessing failed because the region does not belong to the empire.");
			return false;
		}
		if (string.IsNullOrEmpty(order.UserDefinedName) || order.UserDefinedName.Trim().Length == 0)
		{
			Diagnostics.LogError("Order preprocessing failed because the name is empty.");
			return false;
		}
		return true;
	}

	private IEnumerator ChangeRegionUserDefinedNameProcessor(OrderChangeRegionUserDefinedName order)
	{
		Region region = this.WorldPositionningService.GetRegion(order.RegionIndex);
		if (region != null)
		{
			region.UserDefinedName = order.UserDefinedName;
		}
		yield break;
	}

	/// <summary>
	/// The entities that carry a name of the player's are the empire's armies.
	/// </summary>
	private bool ChangeEntityUserDefinedNamePreprocessor(OrderChangeEntityUserDefinedName order)
	{
		if (this.GetOrderArmy(order.GameEntityGUID) == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the entity is not an army of the empire.");
			return false;
		}
		if (string.IsNullOrEmpty(order.UserDefinedName) || order.UserDefinedName.Trim().Length == 0)
		{
			Diagnostics.LogError("Order preprocessing failed because the name is empty.");
			return false;
		}
		return true;
	}

	private IEnumerator ChangeEntityUserDefinedNameProcessor(OrderChangeEntityUserDefinedName order)
	{
		Army army = this.GetOrderArmy(order.GameEntityGUID);
		if (army != null)
		{
			army.UserDefinedName = order.UserDefinedName;
		}
		yield break;
	}

	private bool ChangeDryDockWorldPositionPreprocessor(OrderChangeDryDockWorldPosition order)
	{
		if (this.GetCity(order.GameEntityGUID) == null || !order.WorldPosition.IsValid)
		{
			Diagnostics.LogError("Order preprocessing failed because the city or the position is not valid.");
			return false;
		}
		return true;
	}

	private IEnumerator ChangeDryDockWorldPositionProcessor(OrderChangeDryDockWorldPosition order)
	{
		City city = this.GetCity(order.GameEntityGUID);
		if (city != null)
		{
			city.DryDockPosition = order.WorldPosition;
		}
		yield break;
	}

	/// <summary>
	/// The order names a city: a proxy one names the city about to be created by the order that
	/// posted it, which every client has processed before this one.
	/// </summary>
	private bool UpdateCadastralMapPreprocessor(OrderUpdateCadastralMap order)
	{
		if (order.CityGameEntityGUID == GameEntityGUID.Zero || order.PathfindingMovementCapacity == PathfindingMovementCapacity.None)
		{
			Diagnostics.LogError("Order preprocessing failed because the city or the movement capacity is not valid.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// Connecting adds the movement capacity to the city's cadastral map and the roads the cadaster
	/// gives; disconnecting takes the capacity away.
	/// </summary>
	private IEnumerator UpdateCadastralMapProcessor(OrderUpdateCadastralMap order)
	{
		City city = this.GetCity(order.CityGameEntityGUID);
		if (city == null)
		{
			Diagnostics.LogError("Skipping cadastral map update because the city is not valid.");
			yield break;
		}
		ICadasterService cadasterService = (DepartmentOfTheInterior.Game == null) ? null : DepartmentOfTheInterior.Game.GetService<ICadasterService>();
		if (order.Operation == CadastralMapOperation.Disconnect)
		{
			if (cadasterService != null)
			{
				cadasterService.Disconnect(city, order.PathfindingMovementCapacity, false);
			}
			city.CadastralMap.ConnectedMovementCapacity &= ~order.PathfindingMovementCapacity;
			yield break;
		}
		if (cadasterService != null)
		{
			ushort[] roads = cadasterService.Connect(city, order.PathfindingMovementCapacity, order.Operation == CadastralMapOperation.Proxy);
			if (roads != null && roads.Length > 0)
			{
				city.CadastralMap.Roads = (city.CadastralMap.Roads ?? new List<ushort>()).Union(roads).ToList();
			}
		}
		city.CadastralMap.ConnectedMovementCapacity |= order.PathfindingMovementCapacity;
	}

	/// <summary>
	/// The army of the empire that the GUID names; none when it is not one.
	/// </summary>
	private Army GetOrderArmy(GameEntityGUID armyGuid)
	{
		DepartmentOfDefense departmentOfDefense = base.Empire.GetAgency<DepartmentOfDefense>();
		return (departmentOfDefense == null) ? null : departmentOfDefense.GetArmy(armyGuid);
	}

	/// <summary>
	/// A district of the type on the position, with the position's tile names.
	/// </summary>
	private District CreateDistrictAt(GameEntityGUID guid, WorldPosition worldPosition)
	{
		StaticString terrainTypeName = this.WorldPositionningService.GetTerrainTypeMappingName(this.WorldPositionningService.GetTerrainType(worldPosition));
		StaticString biomeTypeName = this.WorldPositionningService.GetBiomeTypeMappingName(this.WorldPositionningService.GetBiomeType(worldPosition));
		StaticString anomalyTypeName = this.WorldPositionningService.GetAnomalyTypeMappingName(this.WorldPositionningService.GetAnomalyType(worldPosition));
		StaticString riverTypeName = this.WorldPositionningService.GetRiverTypeMappingName(this.WorldPositionningService.GetRiverId(worldPosition));
		return this.CreateDistrict(guid, worldPosition, DistrictType.Exploitation, terrainTypeName, biomeTypeName, anomalyTypeName, riverTypeName);
	}

	/// <summary>
	/// The camp's units leave it as new armies of the empire, on the tiles the transfers name.
	/// </summary>
	private void TransferCampGarrison(Camp camp, OrderCreateDistrictImprovement.CampGarrisonTransferData[] transfers)
	{
		DepartmentOfDefense departmentOfDefense = base.Empire.GetAgency<DepartmentOfDefense>();
		if (transfers == null || departmentOfDefense == null)
		{
			return;
		}
		for (int index = 0; index < transfers.Length; index++)
		{
			Army army = departmentOfDefense.CreateArmy(transfers[index].ArmyGUID, false);
			army.SetWorldPositionWithEstimatedTimeOfArrival(transfers[index].WorldPosition, global::Game.Time);
			for (int unitIndex = 0; unitIndex < transfers[index].UnitsGUIDs.Length; unitIndex++)
			{
				GameEntityGUID unitGuid = transfers[index].UnitsGUIDs[unitIndex];
				Unit unit = camp.StandardUnits.FirstOrDefault((Unit match) => match.GUID == unitGuid);
				if (unit != null)
				{
					camp.RemoveUnit(unit);
					army.AddUnit(unit);
				}
			}
			army.ClientLocalizedName = departmentOfDefense.GenerateArmyClientLocalizedName(army);
			army.Refresh(true);
			departmentOfDefense.AddArmy(army);
		}
	}

	/// <summary>
	/// Undoes the camp's creation: its districts and the units left in it are unregistered and
	/// disposed, and the city has no camp any more.
	/// </summary>
	private void RemoveCamp(City city)
	{
		Camp camp = city.Camp;
		if (camp == null)
		{
			return;
		}
		District[] districts = camp.Districts.ToArray();
		for (int index = 0; index < districts.Length; index++)
		{
			camp.RemoveDistrict(districts[index], false);
			city.RemoveChild(districts[index]);
			this.GameEntityRepositoryService.Unregister(districts[index]);
			districts[index].Dispose();
		}
		Unit[] units = camp.StandardUnits.ToArray();
		for (int index = 0; index < units.Length; index++)
		{
			camp.RemoveUnit(units[index]);
			this.GameEntityRepositoryService.Unregister(units[index]);
			units[index].Dispose();
		}
		city.Camp = null;
		city.RemoveChild(camp);
		this.GameEntityRepositoryService.Unregister(camp);
		camp.Dispose();
		city.Refresh(false);
	}
}
