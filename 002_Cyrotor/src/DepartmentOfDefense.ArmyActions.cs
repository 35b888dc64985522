using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

/// <summary>
/// The department of defense's processors of the army toggles that start or stop a standing
/// action on a target (pillage, aspiration, dismantling of a device, naval siege, catspaw), and
/// of the orders on the empire's units and designs (refit, sale, removal of a design).
/// </summary>
public partial class DepartmentOfDefense
{
	/// <summary>
	/// A pillage starts only on a site the army may pillage from where it stands; it may be
	/// stopped any time.
	/// </summary>
	private bool TogglePillagePreprocessor(OrderTogglePillage order)
	{
		if (!this.CanToggle(order.ArmyGuid))
		{
			return false;
		}
		if (order.ToggleState && !DepartmentOfDefense.CanStartPillage(this.GetArmy(order.ArmyGuid), this.GetPointOfInterest(order.TargetGuid), true))
		{
			Diagnostics.LogError("Order preprocessing failed because the army may not pillage the target.");
			return false;
		}
		return true;
	}

	private IEnumerator TogglePillageProcessor(OrderTogglePillage order)
	{
		Army army = this.GetArmy(order.ArmyGuid);
		if (army == null)
		{
			yield break;
		}
		if (order.ToggleState)
		{
			this.StartPillage(army, this.GetPointOfInterest(order.TargetGuid));
		}
		else if (army.PillageTarget.IsValid)
		{
			DepartmentOfDefense.StopPillage(army);
		}
		this.OnArmyActionStateChange();
	}

	/// <summary>
	/// An army aspirates a point of interest of the region it stands in, unless it besieges,
	/// pillages or dismantles a device, or the point is a deposit a city of the region exploits
	/// already.
	/// </summary>
	private bool ToggleAspiratePreprocessor(OrderToggleAspirate order)
	{
		if (!this.CanToggle(order.ArmyGuid))
		{
			return false;
		}
		if (!order.ToggleState)
		{
			return true;
		}
		Army army = this.GetArmy(order.ArmyGuid);
		PointOfInterest pointOfInterest = this.GetPointOfInterest(order.TargetGuid);
		if (pointOfInterest == null || (this.WorldPositionningService != null && this.WorldPositionningService.GetRegion(army.WorldPosition) != pointOfInterest.Region))
		{
			Diagnostics.LogError("Order preprocessing failed because the target is not a point of interest of the army's region.");
			return false;
		}
		if (army.SimulationObject.Tags.Contains(DepartmentOfTheInterior.ArmyStatusBesiegerDescriptorName) || army.IsPillaging || army.IsDismantlingDevice)
		{
			Diagnostics.LogError("Order preprocessing failed because the army besieges, pillages or dismantles a device.");
			return false;
		}
		if (pointOfInterest.Region.City != null && pointOfInterest.SimulationObject.Tags.Contains("ExploitedPointOfInterest"))
		{
			Diagnostics.LogError("Order preprocessing failed because the deposit is exploited already.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// The aspirating army sees with the eyes of the empire that owns the region's city
	/// (Army's infiltration bits), so the visibility is computed again.
	/// </summary>
	private IEnumerator ToggleAspirateProcessor(OrderToggleAspirate order)
	{
		Army army = this.GetArmy(order.ArmyGuid);
		if (army == null)
		{
			yield break;
		}
		if (!order.ToggleState)
		{
			this.StopAspirating(army);
		}
		else if (this.GetPointOfInterest(order.TargetGuid) != null)
		{
			army.AspirateTarget = order.TargetGuid;
			army.LineOfSightDirty = true;
			army.Refresh(false);
			if (this.visibilityService != null)
			{
				this.visibilityService.NotifyVisibilityHasChanged(base.Empire as global::Empire);
			}
		}
		this.OnArmyActionStateChange();
	}

	/// <summary>
	/// An army of the empire ends the pillage of its target once the site has no pillage
	/// defense left; the server draws the loot from the pillage rewards of the site's tags.
	/// </summary>
	private bool PillageSucceedPreprocessor(OrderPillageSucceed order)
	{
		Army army = this.GetArmy(order.ArmyGuid);
		PointOfInterest pointOfInterest = this.GetPointOfInterest(order.PointOfInterestGuid);
		if (army == null || pointOfInterest == null || army.PillageTarget != pointOfInterest.GUID || DepartmentOfDefense.GetRemainingTurnToPillage(army, pointOfInterest) != 0)
		{
			Diagnostics.LogError("Order preprocessing failed because the army has not pillaged the site to the end.");
			return false;
		}
		List<IDroppable> droppables = new List<IDroppable>();
		IDatabase<PillageRewardDefinition> pillageRewardDefinitions = Databases.GetDatabase<PillageRewardDefinition>(false);
		if (pillageRewardDefinitions != null)
		{
			InterpreterContext interpreterContext = new InterpreterContext(army.SimulationObject);
			foreach (PillageRewardDefinition pillageRewardDefinition in pillageRewardDefinitions.GetValues())
			{
				if (pillageRewardDefinition.Rewards == null || pillageRewardDefinition.PointOfInterestTags == null || !pointOfInterest.SimulationObject.Tags.Contains(pillageRewardDefinition.PointOfInterestTags))
				{
					continue;
				}
				foreach (PillageReward reward in pillageRewardDefinition.Rewards)
				{
					IDroppable droppable = (reward != null) ? reward.ComputeReward(army, interpreterContext) : null;
					if (droppable != null)
					{
						droppables.Add(droppable);
					}
				}
			}
		}
		order.Droppables = droppables.ToArray();
		return true;
	}

	/// <summary>
	/// The pillage stops, the site is left pillaged (no army may pillage it again while it is),
	/// the empire and its army receive the loot, and both empires are told.
	/// </summary>
	private IEnumerator PillageSucceedProcessor(OrderPillageSucceed order)
	{
		Army army = this.GetArmy(order.ArmyGuid);
		PointOfInterest pointOfInterest = this.GetPointOfInterest(order.PointOfInterestGuid);
		if (army == null || pointOfInterest == null)
		{
			yield break;
		}
		DepartmentOfDefense.StopPillage(army, pointOfInterest);
		SimulationDescriptor pillageStatus;
		IDatabase<SimulationDescriptor> simulationDescriptors = Databases.GetDatabase<SimulationDescriptor>(false);
		if (simulationDescriptors != null && simulationDescriptors.TryGetValue(DepartmentOfDefense.PillageStatusDescriptor, out pillageStatus))
		{
			pointOfInterest.AddDescriptor(pillageStatus, false);
			pointOfInterest.Refresh(false);
		}
		IDroppable[] droppables = order.Droppables ?? new IDroppable[0];
		foreach (IDroppable droppable in droppables)
		{
			if (droppable is IDroppableWithRewardAllocation)
			{
				((IDroppableWithRewardAllocation)droppable).AllocateRewardTo(base.Empire as global::Empire, army);
			}
		}
		if (this.EventService != null)
		{
			this.EventService.Notify(new EventPillageSucceed(base.Empire, army, pointOfInterest, droppables));
			if (pointOfInterest.Region.City != null)
			{
				this.EventService.Notify(new EventPillageSuffered(pointOfInterest.Region.City.Empire, army, pointOfInterest));
			}
		}
		this.OnArmyActionStateChange();
	}

	/// <summary>
	/// An army dismantles a terraformation device on its tile or next to it, that no other army
	/// dismantles.
	/// </summary>
	private bool ToggleDismantleDevicePreprocessor(OrderToggleDismantleDevice order)
	{
		if (!this.CanToggle(order.ArmyGuid))
		{
			return false;
		}
		if (!order.ToggleState)
		{
			return true;
		}
		Army army = this.GetArmy(order.ArmyGuid);
		TerraformDevice device = this.GetTerraformDevice(order.TargetGuid);
		if (device == null || (this.WorldPositionningService != null && this.WorldPositionningService.GetDistance(army.WorldPosition, device.WorldPosition) > 1))
		{
			Diagnostics.LogError("Order preprocessing failed because the target is not a device next to the army.");
			return false;
		}
		if (device.DismantlingArmyGUID.IsValid && device.DismantlingArmyGUID != army.GUID)
		{
			Diagnostics.LogError("Order preprocessing failed because another army dismantles the device.");
			return false;
		}
		return true;
	}

	private IEnumerator ToggleDismantleDeviceProcessor(OrderToggleDismantleDevice order)
	{
		Army army = this.GetArmy(order.ArmyGuid);
		if (army == null)
		{
			yield break;
		}
		TerraformDevice device = this.GetTerraformDevice(order.ToggleState ? order.TargetGuid : army.DismantlingDeviceTarget);
		if (!order.ToggleState)
		{
			this.StopDismantelingDevice(army, device);
		}
		else if (device != null)
		{
			army.DismantlingDeviceTarget = device.GUID;
			device.DismantlingArmyGUID = army.GUID;
			device.ChargesWhenDismantleStarted = device.Charges;
			army.Refresh(false);
		}
		this.OnArmyActionStateChange();
	}

	/// <summary>
	/// A fleet blockades a city of another empire from one of the city's district tiles, if the
	/// relation with its owner allows a siege (privateers blockade anyone); it may lift it any
	/// time.
	/// </summary>
	private bool ToggleNavalSiegePreprocessor(OrderToggleNavalSiege order)
	{
		if (!this.CanToggle(order.ArmyGuid))
		{
			return false;
		}
		Army army = this.GetArmy(order.ArmyGuid);
		City city = this.GetCity(order.CityGuid);
		if (city == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the target is not a city.");
			return false;
		}
		if (!order.ToggleState)
		{
			return true;
		}
		if (city.Empire == null || city.Empire == base.Empire || !city.Districts.Any((District match) => match.WorldPosition == army.WorldPosition))
		{
			Diagnostics.LogError("Order preprocessing failed because the fleet is not on a district of a foreign city.");
			return false;
		}
		DepartmentOfForeignAffairs departmentOfForeignAffairs = base.Empire.GetAgency<DepartmentOfForeignAffairs>();
		if (!army.IsPrivateers && departmentOfForeignAffairs != null && !departmentOfForeignAffairs.CanBesiegeCity(city))
		{
			Diagnostics.LogError("Order preprocessing failed because the empire may not besiege the city.");
			return false;
		}
		return true;
	}

	private IEnumerator ToggleNavalSiegeProcessor(OrderToggleNavalSiege order)
	{
		Army army = this.GetArmy(order.ArmyGuid);
		City city = this.GetCity(order.CityGuid);
		DepartmentOfTheInterior cityDepartmentOfTheInterior = (city == null || city.Empire == null) ? null : city.Empire.GetAgency<DepartmentOfTheInterior>();
		if (army == null || cityDepartmentOfTheInterior == null)
		{
			yield break;
		}
		if (order.ToggleState)
		{
			cityDepartmentOfTheInterior.StartNavalSiege(city, army);
		}
		else
		{
			cityDepartmentOfTheInterior.StopNavalSiege(city, army);
		}
		this.OnArmyActionStateChange();
	}

	/// <summary>
	/// An empire of the catspaw trait takes over an army of a minor or naval empire, that is in
	/// no battle, for its catspaw cost; it releases one of its catspaws when it is in no battle,
	/// siege, pillage nor dismantling of a device.
	/// </summary>
	private bool ToggleCatspawPreprocessor(OrderToggleCatspaw order)
	{
		IGameEntity gameEntity;
		Army army = (this.GameEntityRepositoryService != null && this.GameEntityRepositoryService.TryGetValue(order.ArmyGuid, out gameEntity)) ? gameEntity as Army : null;
		if (army == null || army.IsInEncounter)
		{
			Diagnostics.LogError("Order preprocessing failed because the target is not an army out of battle.");
			return false;
		}
		if (!order.ToggleState)
		{
			if (army.Empire != base.Empire || !army.HasCatspaw || army.SimulationObject.Tags.Contains(DepartmentOfTheInterior.ArmyStatusBesiegerDescriptorName) || army.IsPillaging || army.IsDismantlingDevice)
			{
				Diagnostics.LogError("Order preprocessing failed because the army is not a free catspaw of the empire.");
				return false;
			}
			return true;
		}
		if (!base.Empire.SimulationObject.Tags.Contains(DownloadableContent16.FactionTraitCatspaw) || !(army.Empire is MinorEmpire || army.Empire is NavalEmpire) || army.HasCatspaw)
		{
			Diagnostics.LogError("Order preprocessing failed because the empire may not take the army over.");
			return false;
		}
		DepartmentOfTheTreasury departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		if (departmentOfTheTreasury != null && !departmentOfTheTreasury.CanAfford(DepartmentOfDefense.GetCatspawCost(base.Empire, army)))
		{
			Diagnostics.LogError("Order preprocessing failed because the empire can't afford the catspaw cost.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// The army changes hands: taken over, it is paid for and its units get the empire's
	/// mercenary copies of their designs (a catspaw sails as privateers); released, it goes back
	/// to the empire it was taken from, on that empire's copies of the designs.
	/// </summary>
	private IEnumerator ToggleCatspawProcessor(OrderToggleCatspaw order)
	{
		IGameEntity gameEntity;
		Army army = (this.GameEntityRepositoryService != null && this.GameEntityRepositoryService.TryGetValue(order.ArmyGuid, out gameEntity)) ? gameEntity as Army : null;
		if (army == null || army.Empire == null)
		{
			yield break;
		}
		DepartmentOfDefense from = army.Empire.GetAgency<DepartmentOfDefense>();
		DepartmentOfDefense to = this;
		if (order.ToggleState)
		{
			DepartmentOfTheTreasury departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
			ConstructionCost[] costs = DepartmentOfDefense.GetCatspawCost(base.Empire, army);
			for (int index = 0; departmentOfTheTreasury != null && index < costs.Length; index++)
			{
				departmentOfTheTreasury.TryTransferResources(base.Empire.SimulationObject, costs[index].ResourceName, -costs[index].GetValue(base.Empire.SimulationObject));
			}
			army.CatspawOriginalEmpireIndex = army.Empire.Index;
		}
		else
		{
			global::Game game = (this.GameService != null) ? this.GameService.Game as global::Game : null;
			int originalIndex = army.CatspawOriginalEmpireIndex;
			if (game == null || game.Empires == null || originalIndex < 0 || originalIndex >= game.Empires.Length)
			{
				yield break;
			}
			to = game.Empires[originalIndex].GetAgency<DepartmentOfDefense>();
		}
		if (from == null || to == null)
		{
			yield break;
		}
		foreach (Unit unit in army.StandardUnits)
		{
			to.AddCatspawUnitDesignAndRetrofit(unit, order.ToggleState);
		}
		from.ReleaseArmy(army);
		this.GameEntityRepositoryService.Unregister(army);
		to.AddArmy(army);
		army.SetCatspaw(order.ToggleState);
		to.TogglePrivateers(army, order.ToggleState);
		army.Refresh(false);
		this.OnArmyActionStateChange();
	}

	/// <summary>
	/// Each unit of the empire takes the latest revision of its design, when a newer one exists
	/// and the unit may be refitted where it stands; the server writes down what the refit costs
	/// (the sum for every unit), which the empire must afford.
	/// </summary>
	private bool RetrofitUnitPreprocessor(OrderRetrofitUnit order)
	{
		if (order.UnitGuids == null || order.UnitGuids.Length == 0)
		{
			Diagnostics.LogError("Order preprocessing failed because no unit is refitted.");
			return false;
		}
		Dictionary<StaticString, float> totals = new Dictionary<StaticString, float>();
		for (int index = 0; index < order.UnitGuids.Length; index++)
		{
			Unit unit = this.GetUnitByGUID(order.UnitGuids[index]);
			UnitDesign unitDesign = this.GetRetrofitUnitDesign(unit);
			if (unitDesign == null)
			{
				Diagnostics.LogError("Order preprocessing failed because the unit #{0} is not an outdated unit of the empire.", new object[] { order.UnitGuids[index] });
				return false;
			}
			ConstructionCost[] costs = this.GetRetrofitCosts(unit, unitDesign);
			DepartmentOfDefense.CheckRetrofitPrerequisitesResult result = this.CheckRetrofitPrerequisites(unit, costs);
			if (result != DepartmentOfDefense.CheckRetrofitPrerequisitesResult.Ok)
			{
				Diagnostics.LogError("Order preprocessing failed because the unit #{0} may not be refitted ({1}).", new object[] { order.UnitGuids[index], result });
				return false;
			}
			foreach (ConstructionCost cost in costs)
			{
				float total;
				totals.TryGetValue(cost.ResourceName, out total);
				totals[cost.ResourceName] = total + cost.GetValue(base.Empire.SimulationObject);
			}
		}
		ConstructionCost[] retrofitCosts = totals.Select((KeyValuePair<StaticString, float> total) => new ConstructionCost(total.Key, total.Value, true, false)).ToArray();
		DepartmentOfTheTreasury departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		if (departmentOfTheTreasury != null && !departmentOfTheTreasury.CanAfford(retrofitCosts))
		{
			Diagnostics.LogError("Order preprocessing failed because the empire can't afford the refit.");
			return false;
		}
		order.RetrofitCosts = retrofitCosts;
		order.ResourceStocks = retrofitCosts.Select((ConstructionCost cost) => new ConstructionResourceStock(cost.ResourceName, base.Empire.SimulationObject) { Stock = cost.GetValue(base.Empire.SimulationObject) }).ToArray();
		return true;
	}

	/// <summary>
	/// The costs are paid, then each unit loses the items of its old design and takes those of
	/// the new one.
	/// </summary>
	private IEnumerator RetrofitUnitProcessor(OrderRetrofitUnit order)
	{
		DepartmentOfTheTreasury departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		for (int index = 0; departmentOfTheTreasury != null && order.ResourceStocks != null && index < order.ResourceStocks.Length; index++)
		{
			departmentOfTheTreasury.TryTransferResources(base.Empire.SimulationObject, order.ResourceStocks[index].PropertyName, -order.ResourceStocks[index].Stock);
		}
		for (int index = 0; index < order.UnitGuids.Length; index++)
		{
			Unit unit = this.GetUnitByGUID(order.UnitGuids[index]);
			UnitDesign unitDesign = this.GetRetrofitUnitDesign(unit);
			if (unitDesign == null)
			{
				continue;
			}
			DepartmentOfDefense.RemoveEquipmentSet(unit);
			unit.UnitDesign = unitDesign;
			DepartmentOfDefense.ApplyEquipmentSet(unit);
			unit.Refresh(false);
			if (unit.Garrison != null)
			{
				unit.Garrison.Refresh(false);
			}
		}
		yield break;
	}

	/// <summary>
	/// Standard units of the empire's garrisons that may be sold (not those of a catspaw, nor of
	/// an army locked or in a battle) are sold for what the market pays for them, and leave.
	/// </summary>
	private bool SellUnitsPreprocessor(OrderSellUnits order)
	{
		if (order.UnitGUIDs == null || order.UnitGUIDs.Length == 0)
		{
			Diagnostics.LogError("Order preprocessing failed because no unit is sold.");
			return false;
		}
		for (int index = 0; index < order.UnitGUIDs.Length; index++)
		{
			Unit unit = this.GetUnitByGUID(order.UnitGUIDs[index]);
			Army army = (unit != null) ? unit.Garrison as Army : null;
			if (unit == null || unit.Garrison == null || unit == unit.Garrison.Hero || unit.CheckUnitAbility(UnitAbility.ReadonlyUnsalable, -1) || (army != null && (army.IsLocked || army.IsInEncounter)))
			{
				Diagnostics.LogError("Order preprocessing failed because the unit #{0} is not a salable unit of the empire.", new object[] { order.UnitGUIDs[index] });
				return false;
			}
		}
		return true;
	}

	private IEnumerator SellUnitsProcessor(OrderSellUnits order)
	{
		DepartmentOfTheTreasury departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		for (int index = 0; departmentOfTheTreasury != null && index < order.UnitGUIDs.Length; index++)
		{
			Unit unit = this.GetUnitByGUID(order.UnitGUIDs[index]);
			if (unit != null)
			{
				float price = TradableUnit.GetPriceWithSalesTaxes(unit, TradableTransactionType.Sellout, base.Empire as global::Empire, 1f);
				departmentOfTheTreasury.TryTransferResources(base.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, price);
			}
		}
		this.DisbandUnits(order.UnitGUIDs);
		yield break;
	}

	/// <summary>
	/// An available design of the empire (of that revision) leaves its database; the units built
	/// on it keep it.
	/// </summary>
	private bool RemoveUnitDesignPreprocessor(OrderRemoveUnitDesign order)
	{
		if (this.GetRemovedUnitDesign(order) == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the design is not an available design of the empire.");
			return false;
		}
		return true;
	}

	private IEnumerator RemoveUnitDesignProcessor(OrderRemoveUnitDesign order)
	{
		UnitDesign unitDesign = this.GetRemovedUnitDesign(order);
		if (unitDesign != null && this.availableUnitDesigns.Remove(unitDesign))
		{
			this.OnUnitDesignDatabaseChanged(unitDesign, UnitDesignDatabaseChangeEventArgs.UnitDesignDatabaseChangeAction.Destroyed);
		}
		yield break;
	}

	private UnitDesign GetRemovedUnitDesign(OrderRemoveUnitDesign order)
	{
		return this.availableUnitDesigns.FirstOrDefault((UnitDesign match) => match.Model == order.UnitDesignModel && match.ModelRevision == order.UnitDesignModelRevision);
	}

	/// <summary>
	/// The latest revision of the unit's design, when the unit is one of the empire's and its
	/// design is outdated; null otherwise.
	/// </summary>
	private UnitDesign GetRetrofitUnitDesign(Unit unit)
	{
		UnitDesign unitDesign;
		if (unit == null || unit.UnitDesign == null || !((IUnitDesignDatabase)this).TryGetValue(unit.UnitDesign.Model, out unitDesign, false))
		{
			return null;
		}
		return (unitDesign.ModelRevision > unit.UnitDesign.ModelRevision) ? unitDesign : null;
	}

	private PointOfInterest GetPointOfInterest(GameEntityGUID guid)
	{
		IGameEntity gameEntity;
		return (this.GameEntityRepositoryService != null && this.GameEntityRepositoryService.TryGetValue(guid, out gameEntity)) ? gameEntity as PointOfInterest : null;
	}

	private City GetCity(GameEntityGUID guid)
	{
		IGameEntity gameEntity;
		return (this.GameEntityRepositoryService != null && this.GameEntityRepositoryService.TryGetValue(guid, out gameEntity)) ? gameEntity as City : null;
	}

	private TerraformDevice GetTerraformDevice(GameEntityGUID guid)
	{
		ITerraformDeviceRepositoryService terraformDeviceRepositoryService = (this.GameService != null && this.GameService.Game != null) ? this.GameService.Game.Services.GetService<ITerraformDeviceRepositoryService>() : null;
		return (terraformDeviceRepositoryService != null && guid.IsValid) ? terraformDeviceRepositoryService[guid] as TerraformDevice : null;
	}
}
