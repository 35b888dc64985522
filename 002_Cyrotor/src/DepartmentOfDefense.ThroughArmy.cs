using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The department of defense's processors of what an army's action does for the empire's units
/// and cities (the army may be another empire's, which pays): heal the units of an army standing
/// next to it, raise the defenses of a city it stands in; and of the end of a terraformation
/// device that an army of the empire dismantled.
/// </summary>
public partial class DepartmentOfDefense
{
	/// <summary>
	/// The healing army, out of battle, not cooling down and with the action's points, of the
	/// empire or of a friend, stands next to the army of the empire whose units it heals, and its
	/// empire can pay the healing.
	/// </summary>
	private bool HealUnitsThroughArmyPreprocessor(OrderHealUnitsThroughArmy order)
	{
		Army healer = this.GetArmyOfAnyEmpire(order.ArmyGUID);
		if (!this.CanActThroughArmy(healer, order.NumberOfActionPointsToSpend))
		{
			return false;
		}
		if (order.UnitGUIDs == null || order.UnitGUIDs.Length == 0)
		{
			Diagnostics.LogError("Order preprocessing failed because no unit is healed.");
			return false;
		}
		if (healer.Empire != base.Empire && !healer.Empire.GetAgency<DepartmentOfForeignAffairs>().IsFriend(base.Empire as global::Empire))
		{
			Diagnostics.LogError("Order preprocessing failed because the healer's empire is no friend of the empire.");
			return false;
		}
		for (int index = 0; index < order.UnitGUIDs.Length; index++)
		{
			Unit unit = this.GetUnitByGUID(order.UnitGUIDs[index]);
			Army army = (unit != null) ? unit.Garrison as Army : null;
			if (army == null || this.WorldPositionningService.GetDistance(army.WorldPosition, healer.WorldPosition) > 1)
			{
				Diagnostics.LogError("Order preprocessing failed because the unit #{0} is not in an army of the empire next to the healer.", new object[]
				{
					order.UnitGUIDs[index]
				});
				return false;
			}
		}
		if (order.Costs != null && !healer.Empire.GetAgency<DepartmentOfTheTreasury>().CanAfford(order.Costs))
		{
			Diagnostics.LogError("Order preprocessing failed because the healer's empire cannot pay the healing.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// The healer spends the action's points and starts its cooldown, its empire pays, and each
	/// unit gains the share of its maximum health the order gives.
	/// </summary>
	private IEnumerator HealUnitsThroughArmyProcessor(OrderHealUnitsThroughArmy order)
	{
		Army healer = this.GetArmyOfAnyEmpire(order.ArmyGUID);
		if (healer == null)
		{
			yield break;
		}
		this.SpendThroughArmy(healer, order.NumberOfActionPointsToSpend, order.ArmyActionCooldownDuration);
		DepartmentOfTheTreasury departmentOfTheTreasury = healer.Empire.GetAgency<DepartmentOfTheTreasury>();
		for (int index = 0; order.Costs != null && index < order.Costs.Length; index++)
		{
			if (order.Costs[index] != null)
			{
				departmentOfTheTreasury.TryTransferResources(healer.Empire.SimulationObject, order.Costs[index].ResourceName, -order.Costs[index].GetValue(healer.Empire.SimulationObject));
			}
		}
		List<Unit> units = new List<Unit>();
		for (int index = 0; index < order.UnitGUIDs.Length; index++)
		{
			Unit unit = this.GetUnitByGUID(order.UnitGUIDs[index]);
			if (unit != null)
			{
				units.Add(unit);
			}
		}
		DepartmentOfDefense.HealUnits(units, order.Amount);
	}

	/// <summary>
	/// The army, out of battle, not cooling down and with the action's points, stands on a tile of
	/// the empire's city.
	/// </summary>
	private bool FortifyCityDefensesThroughArmyPreprocessor(OrderFortifyCityDefensesThroughArmy order)
	{
		Army army = this.GetArmyOfAnyEmpire(order.ArmyGUID);
		if (!this.CanActThroughArmy(army, order.NumberOfActionPointsToSpend))
		{
			return false;
		}
		City city = base.Empire.GetAgency<DepartmentOfTheInterior>().GetCity(order.CityGUID);
		District district = this.WorldPositionningService.GetDistrict(army.WorldPosition);
		if (city == null || district == null || district.City != city || !District.IsACityTile(district))
		{
			Diagnostics.LogError("Order preprocessing failed because the army does not stand in a city of the empire.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// The army spends the action's points and starts its cooldown; the city's defense rises by
	/// the amount, up to its maximum.
	/// </summary>
	private IEnumerator FortifyCityDefensesThroughArmyProcessor(OrderFortifyCityDefensesThroughArmy order)
	{
		Army army = this.GetArmyOfAnyEmpire(order.ArmyGUID);
		City city = base.Empire.GetAgency<DepartmentOfTheInterior>().GetCity(order.CityGUID);
		if (army == null || city == null)
		{
			yield break;
		}
		this.SpendThroughArmy(army, order.NumberOfActionPointsToSpend, order.ArmyActionCooldownDuration);
		float defense = city.GetPropertyBaseValue(SimulationProperties.CityDefensePoint) + order.Amount;
		city.SetPropertyBaseValue(SimulationProperties.CityDefensePoint, Math.Min(defense, city.GetPropertyValue(SimulationProperties.MaximumCityDefensePoint)));
		city.Refresh(false);
	}

	/// <summary>
	/// The army of the empire still dismantles the device, which has no charge left.
	/// </summary>
	private bool DismantleDeviceSucceedPreprocessor(OrderDismantleDeviceSucceed order)
	{
		Army army = this.GetArmy(order.ArmyGuid);
		TerraformDevice device = this.GetTerraformDevice(order.DeviceGuid);
		if (army == null || device == null || device.DismantlingArmyGUID != army.GUID || device.Charges > 0f)
		{
			Diagnostics.LogError("Order preprocessing failed because the army has not dismantled the device.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// The device leaves the map; both empires are told.
	/// </summary>
	private IEnumerator DismantleDeviceSucceedProcessor(OrderDismantleDeviceSucceed order)
	{
		ITerraformDeviceService terraformDeviceService = this.GameService.Game.Services.GetService<ITerraformDeviceService>();
		TerraformDevice device = this.GetTerraformDevice(order.DeviceGuid);
		if (terraformDeviceService != null && device != null)
		{
			terraformDeviceService.DestroyDevice(device, this.GetArmy(order.ArmyGuid));
		}
		this.OnArmyActionStateChange();
		yield break;
	}

	/// <summary>
	/// The army of any empire that the GUID names; none when it is no army.
	/// </summary>
	private Army GetArmyOfAnyEmpire(GameEntityGUID armyGuid)
	{
		IGameEntity gameEntity;
		return (this.GameEntityRepositoryService != null && this.GameEntityRepositoryService.TryGetValue(armyGuid, out gameEntity)) ? gameEntity as Army : null;
	}

	/// <summary>
	/// An army of an empire, out of battle, not cooling down, with the points the action costs.
	/// </summary>
	private bool CanActThroughArmy(Army army, float numberOfActionPointsToSpend)
	{
		if (army == null || army.Empire == null || army.IsInEncounter)
		{
			Diagnostics.LogError("Order preprocessing failed because the army is not valid or is locked in a battle.");
			return false;
		}
		global::Game game = this.GameService.Game as global::Game;
		ICooldownManagementService cooldownManagementService = game.Services.GetService<ICooldownManagementService>();
		Cooldown cooldown;
		if (cooldownManagementService != null && cooldownManagementService.TryGetCooldown(army.GUID, out cooldown) && cooldown.TurnWhenStarted + cooldown.Duration - game.Turn > 0f)
		{
			Diagnostics.LogError("Order preprocessing failed because the army's cooldown is in progress.");
			return false;
		}
		if (numberOfActionPointsToSpend > 0f && army.GetPropertyValue(SimulationProperties.MaximumNumberOfActionPoints) - army.GetPropertyValue(SimulationProperties.ActionPointsSpent) < numberOfActionPointsToSpend)
		{
			Diagnostics.LogError("Order preprocessing failed because the army has not enough action points left.");
			return false;
		}
		return true;
	}

	private void SpendThroughArmy(Army army, float numberOfActionPointsToSpend, float cooldownDuration)
	{
		if (numberOfActionPointsToSpend > 0f)
		{
			ArmyAction.SpendSomeNumberOfActionPoints(army, numberOfActionPointsToSpend);
		}
		ICooldownManagementService cooldownManagementService = this.GameService.Game.Services.GetService<ICooldownManagementService>();
		if (cooldownDuration > 0f && cooldownManagementService != null)
		{
			cooldownManagementService.AddCooldown(army.GUID, cooldownDuration);
		}
	}
}
