using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Game;

/// <summary>
/// The department of defense's order processors written beside the first ones.
/// </summary>
public partial class DepartmentOfDefense
{
	/// <summary>
	/// Set once the empire has had a land unit (neither a settler nor a seafaring unit) built or
	/// bought.
	/// </summary>
	public bool LandUnitBuildOrPurchased { get; set; }

	/// <summary>
	/// A siege starts only from an army of the empire in the region of a city of another empire
	/// that the empire may besiege; it may be stopped any time.
	/// </summary>
	private bool ToggleSiegePreprocessor(OrderToggleSiege order)
	{
		Army army = this.GetArmy(order.ArmyGuid);
		IGameEntity gameEntity;
		if (army == null || !this.GameEntityRepositoryService.TryGetValue(order.CityGuid, out gameEntity) || !(gameEntity is City))
		{
			Diagnostics.LogError("Order preprocessing failed because the army or the city is not valid.");
			return false;
		}
		City city = (City)gameEntity;
		if (!order.ToggleState)
		{
			return true;
		}
		if (city.Empire == null || city.Empire == base.Empire || this.WorldPositionningService.GetRegion(army.WorldPosition) != city.Region)
		{
			Diagnostics.LogError("Order preprocessing failed because the army is not in the region of a foreign city.");
			return false;
		}
		DepartmentOfForeignAffairs departmentOfForeignAffairs = base.Empire.GetAgency<DepartmentOfForeignAffairs>();
		if (departmentOfForeignAffairs != null && !departmentOfForeignAffairs.CanBesiegeCity(army, city, false, false))
		{
			Diagnostics.LogError("Order preprocessing failed because the empire may not besiege the city.");
			return false;
		}
		return true;
	}

	private IEnumerator ToggleSiegeProcessor(OrderToggleSiege order)
	{
		Army army = this.GetArmy(order.ArmyGuid);
		IGameEntity gameEntity;
		if (army == null || !this.GameEntityRepositoryService.TryGetValue(order.CityGuid, out gameEntity) || !(gameEntity is City))
		{
			yield break;
		}
		City city = (City)gameEntity;
		DepartmentOfTheInterior cityDepartmentOfTheInterior = (city.Empire == null) ? null : city.Empire.GetAgency<DepartmentOfTheInterior>();
		if (cityDepartmentOfTheInterior == null)
		{
			yield break;
		}
		if (order.ToggleState)
		{
			cityDepartmentOfTheInterior.StartSiege(city, army);
			this.OnArmyActionStateChange();
			yield break;
		}
		army.RemoveDescriptorByName(DepartmentOfTheInterior.ArmyStatusBesiegerDescriptorName);
		army.Refresh(false);
		if (city.BesiegingEmpire == base.Empire && cityDepartmentOfTheInterior.NeedToStopSiege(city))
		{
			cityDepartmentOfTheInterior.StopSiege(city);
		}
		this.OnArmyActionStateChange();
	}

	/// <summary>
	/// The free tiles next to the garrison where an army made of its units can appear: the tiles
	/// around a city's own tiles (around the garrison's tile for any other garrison) that hold no
	/// army and where its units can stop (on water for a fortress, on land otherwise).
	/// </summary>
	public static List<WorldPosition> GetAvailablePositionsForArmyCreation(IGarrisonWithPosition garrison)
	{
		List<WorldPosition> origins = new List<WorldPosition>();
		if (garrison is City)
		{
			City city = (City)garrison;
			for (int index = 0; index < city.Districts.Count; index++)
			{
				if (District.IsACityTile(city.Districts[index]))
				{
					origins.Add(city.Districts[index].WorldPosition);
				}
			}
		}
		else if (garrison != null)
		{
			origins.Add(garrison.WorldPosition);
		}
		PathfindingMovementCapacity movementCapacity = (garrison is Fortress) ? PathfindingMovementCapacity.Water : PathfindingMovementCapacity.Ground;
		return DepartmentOfDefense.GetAvailablePositionsForArmyCreation(origins, movementCapacity);
	}

	/// <summary>
	/// The free tiles next to the position where a land army can appear (no army on them, and a
	/// land unit can stop there).
	/// </summary>
	public static List<WorldPosition> GetAvailablePositionsForArmyCreation(WorldPosition worldPosition)
	{
		return DepartmentOfDefense.GetAvailablePositionsForArmyCreation(new List<WorldPosition> { worldPosition }, PathfindingMovementCapacity.Ground);
	}

	/// <summary>
	/// Heals each unit by the share of its maximum health (0.5: half of it), up to its maximum.
	/// </summary>
	public static void HealUnits(IEnumerable<Unit> units, float healthGainRatio)
	{
		foreach (Unit unit in units)
		{
			float maximumHealth = unit.GetPropertyValue(SimulationProperties.MaximumHealth);
			float health = unit.GetPropertyValue(SimulationProperties.Health);
			unit.SetPropertyBaseValue(SimulationProperties.Health, Math.Min(maximumHealth, health + healthGainRatio * maximumHealth));
			unit.Refresh(false);
		}
	}

	/// <summary>
	/// The first free tile next to the position where a land army can appear; WorldPosition.Invalid
	/// when there is none.
	/// </summary>
	public static WorldPosition GetFirstAvailablePositionForArmyCreation(WorldPosition worldPosition)
	{
		List<WorldPosition> positions = DepartmentOfDefense.GetAvailablePositionsForArmyCreation(worldPosition);
		return (positions.Count > 0) ? positions[0] : WorldPosition.Invalid;
	}

	/// <summary>
	/// Units leave a garrison of the empire for a new army only when every unit named is in that
	/// garrison and the army has a valid tile; the new army's GUID is given here.
	/// </summary>
	public bool TransferGarrisonToNewArmyPreprocessor(OrderTransferGarrisonToNewArmy order)
	{
		IGarrison garrison = this.GetOrderGarrison(order);
		if (garrison == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the garrison is not valid.");
			return false;
		}
		if (!order.ArmyWorldPosition.IsValid)
		{
			Diagnostics.LogError("Order preprocessing failed because the army position is not valid.");
			return false;
		}
		if (order.TransferedUnitGUIDs == null || order.TransferedUnitGUIDs.Length == 0)
		{
			Diagnostics.LogError("Order preprocessing failed because no unit is transfered.");
			return false;
		}
		for (int index = 0; index < order.TransferedUnitGUIDs.Length; index++)
		{
			GameEntityGUID unitGuid = order.TransferedUnitGUIDs[index];
			if ((garrison.Hero == null || garrison.Hero.GUID != unitGuid) && !garrison.StandardUnits.Any((Unit match) => match.GUID == unitGuid))
			{
				Diagnostics.LogError("Order preprocessing failed because the unit #{0} is not in the garrison.", unitGuid);
				return false;
			}
		}
		order.ArmyGuid = this.GameEntityRepositoryService.GenerateGUID();
		return true;
	}

	/// <summary>
	/// The army comes out facing the given way.
	/// </summary>
	public IEnumerator TransferGarrisonToNewArmyProcessor(OrderTransferGarrisonToNewArmy order, WorldOrientation worldOrientation)
	{
		IGarrison garrison = this.GetOrderGarrison(order);
		if (garrison == null || order.ArmyGuid == GameEntityGUID.Zero)
		{
			Diagnostics.LogError("Skipping the transfer to a new army because the garrison or the army guid is not valid.");
			yield break;
		}
		Army army = this.CreateArmy(order.ArmyGuid, false);
		army.SetWorldPositionWithEstimatedTimeOfArrival(order.ArmyWorldPosition, global::Game.Time);
		army.WorldOrientation = worldOrientation;
		bool onWater = this.PathfindingService != null && this.PathfindingService.GetTileMovementCapacity(order.ArmyWorldPosition, PathfindingFlags.None) == PathfindingMovementCapacity.Water;
		for (int index = 0; index < order.TransferedUnitGUIDs.Length; index++)
		{
			IGameEntity gameEntity;
			if (!this.GameEntityRepositoryService.TryGetValue(order.TransferedUnitGUIDs[index], out gameEntity) || !(gameEntity is Unit))
			{
				continue;
			}
			Unit unit = (Unit)gameEntity;
			// The hero has its own slot, out of the standard units.
			if (unit == garrison.Hero)
			{
				garrison.SetHero(null);
				army.SetHero(unit);
			}
			else
			{
				garrison.RemoveUnit(unit);
				army.AddUnit(unit);
			}
			if (!unit.SimulationObject.Tags.Contains(DownloadableContent16.SeafaringUnit))
			{
				unit.SwitchToEmbarkedUnit(onWater);
			}
		}
		if (!StaticString.IsNullOrEmpty(order.Tag))
		{
			army.SimulationObject.Tags.AddTag(order.Tag);
		}
		army.ClientLocalizedName = this.GenerateArmyClientLocalizedName(army);
		army.Refresh(true);
		this.AddArmy(army);
		if (garrison is Cyrotor.Unity.Simulation.SimulationObjectWrapper)
		{
			((Cyrotor.Unity.Simulation.SimulationObjectWrapper)garrison).Refresh(false);
		}
	}

	private IEnumerator TransferGarrisonToNewArmyProcessor(OrderTransferGarrisonToNewArmy order)
	{
		return this.TransferGarrisonToNewArmyProcessor(order, WorldOrientation.East);
	}

	/// <summary>
	/// The garrison of the empire that the order names, the villages it converted among them; none
	/// when it is not one.
	/// </summary>
	private IGarrison GetOrderGarrison(OrderTransferGarrisonToNewArmy order)
	{
		IGameEntity gameEntity;
		if (!this.GameEntityRepositoryService.TryGetValue(order.GarrisonGuid, out gameEntity))
		{
			return null;
		}
		IGarrison garrison = gameEntity as IGarrison;
		return (garrison != null && garrison.Empire == base.Empire) ? garrison : this.GetGarrison(order.GarrisonGuid);
	}

	/// <summary>
	/// Whether the army may lay siege to the city now: an army of this empire in the city's region,
	/// a city of another empire that no third empire besieges already, and (unless the test is
	/// deferred, the war declaration coming later) a relation with its owner that allows it.
	/// </summary>
	public bool CanBesiegeCity(Army army, City city, bool ignoreInfluenceCost, bool deferredTest)
	{
		if (army == null || city == null || city.Empire == null || army.Empire != base.Empire || city.Empire == base.Empire)
		{
			return false;
		}
		if (city.BesiegingEmpire != null && city.BesiegingEmpire != base.Empire)
		{
			return false;
		}
		if (this.WorldPositionningService != null && this.WorldPositionningService.GetRegion(army.WorldPosition) != city.Region)
		{
			return false;
		}
		if (!deferredTest)
		{
			DepartmentOfForeignAffairs departmentOfForeignAffairs = base.Empire.GetAgency<DepartmentOfForeignAffairs>();
			if (departmentOfForeignAffairs != null && !departmentOfForeignAffairs.CanBesiegeCity(army, city, ignoreInfluenceCost, deferredTest))
			{
				return false;
			}
		}
		return true;
	}

	private static List<WorldPosition> GetAvailablePositionsForArmyCreation(List<WorldPosition> origins, PathfindingMovementCapacity movementCapacity)
	{
		List<WorldPosition> positions = new List<WorldPosition>();
		IWorldPositionningService worldPositionningService = DepartmentOfDefense.worldPositionningServiceStatic;
		if (worldPositionningService == null)
		{
			return positions;
		}
		for (int index = 0; index < origins.Count; index++)
		{
			for (int orientation = 0; orientation < 6; orientation++)
			{
				WorldPosition neighbour = worldPositionningService.GetNeighbourTile(origins[index], (WorldOrientation)orientation, 1);
				if (!neighbour.IsValid || origins.Contains(neighbour) || positions.Contains(neighbour))
				{
					continue;
				}
				if (worldPositionningService.GetArmyAtPosition(neighbour) != null)
				{
					continue;
				}
				if (DepartmentOfDefense.pathfindingServiceStatic != null && !DepartmentOfDefense.pathfindingServiceStatic.IsTileStopable(neighbour, movementCapacity, PathfindingFlags.IgnoreFogOfWar))
				{
					continue;
				}
				positions.Add(neighbour);
			}
		}
		return positions;
	}
}
