using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// The department of defense's answers to the panels: where an army can be raised from a camp or
/// a fleet from a city, what refitting a unit to a new design costs, and word of the armies'
/// actions changing state.
/// </summary>
public partial class DepartmentOfDefense
{
	/// <summary>
	/// Raised when an army action of the empire is switched on or off (by its toggle order), so
	/// that the panels showing the army's actions refresh.
	/// </summary>
	public event EventHandler ArmyActionStateChange;

	/// <summary>
	/// Whether an army made of the camp's units can appear: a free tile (no army on it, and a
	/// land unit can stop there) lies next to one of the camp's tiles.
	/// </summary>
	public static bool CanCreateNewArmyInCamp(Camp camp)
	{
		if (camp == null)
		{
			return false;
		}
		List<WorldPosition> origins = new List<WorldPosition>();
		for (int index = 0; index < camp.Districts.Count; index++)
		{
			if (camp.Districts[index] != null)
			{
				origins.Add(camp.Districts[index].WorldPosition);
			}
		}
		if (origins.Count == 0)
		{
			origins.Add(camp.WorldPosition);
		}
		return DepartmentOfDefense.GetAvailablePositionsForArmyCreation(origins, PathfindingMovementCapacity.Ground).Count > 0;
	}

	/// <summary>
	/// The free tiles next to the city's own tiles where a fleet of the city can appear: on water,
	/// with no army on them.
	/// </summary>
	public static List<WorldPosition> GetAvailablePositionsForSeafaringArmyCreation(City city)
	{
		List<WorldPosition> origins = new List<WorldPosition>();
		if (city != null)
		{
			for (int index = 0; index < city.Districts.Count; index++)
			{
				if (District.IsACityTile(city.Districts[index]))
				{
					origins.Add(city.Districts[index].WorldPosition);
				}
			}
		}
		return DepartmentOfDefense.GetAvailablePositionsForArmyCreation(origins, PathfindingMovementCapacity.Water);
	}

	/// <summary>
	/// What taking the army over as a catspaw costs the empire, paid at once in influence: what its
	/// units are worth (the price of their designs), as the empire's "Catspaw" cost multipliers
	/// make it, rounded down.
	/// </summary>
	public static ConstructionCost[] GetCatspawCost(Cyrotor.Unity.Game.Empire empire, Army army)
	{
		if (empire == null || army == null)
		{
			return null;
		}
		float worth = 0f;
		foreach (Unit unit in army.Units)
		{
			float unitPrice;
			if (unit != null && UnitDesign.TryGetUnitPrice(unit.UnitDesign, out unitPrice))
			{
				worth += unitPrice;
			}
		}
		float cost = (float)Math.Floor(DepartmentOfTheTreasury.ConvertCostsTo(DepartmentOfTheTreasury.Resources.EmpirePoint, "Catspaw", worth, empire));
		return new ConstructionCost[]
		{
			new ConstructionCost(DepartmentOfTheTreasury.Resources.EmpirePoint, cost, true, false)
		};
	}

	/// <summary>
	/// What refitting the unit to the new design costs, paid at once: the costs of the items of the
	/// new design that the unit does not carry yet (an item it already carries costs nothing),
	/// for the unit, multipliers applied, one cost by resource.
	/// </summary>
	public ConstructionCost[] GetRetrofitCosts(Unit unit, UnitDesign newUnitDesign)
	{
		if (unit == null || newUnitDesign == null || newUnitDesign.UnitEquipmentSet == null || newUnitDesign.UnitEquipmentSet.Slots == null)
		{
			return new ConstructionCost[0];
		}
		IDatabase<ItemDefinition> itemDatabase = Databases.GetDatabase<ItemDefinition>(false);
		if (itemDatabase == null)
		{
			return new ConstructionCost[0];
		}
		// The items the unit carries, each as many times as it fills slots.
		List<StaticString> carriedItems = new List<StaticString>();
		if (unit.UnitDesign != null && unit.UnitDesign.UnitEquipmentSet != null && unit.UnitDesign.UnitEquipmentSet.Slots != null)
		{
			for (int index = 0; index < unit.UnitDesign.UnitEquipmentSet.Slots.Length; index++)
			{
				carriedItems.Add(unit.UnitDesign.UnitEquipmentSet.Slots[index].ItemName);
			}
		}
		List<StaticString> resourceNames = new List<StaticString>();
		List<float> values = new List<float>();
		for (int index = 0; index < newUnitDesign.UnitEquipmentSet.Slots.Length; index++)
		{
			StaticString slotItemName = newUnitDesign.UnitEquipmentSet.Slots[index].ItemName;
			if (StaticString.IsNullOrEmpty(slotItemName) || carriedItems.Remove(slotItemName))
			{
				continue;
			}
			StaticString itemName = slotItemName.ToString().Split(DepartmentOfDefense.ItemSeparators)[0];
			ItemDefinition itemDefinition;
			if (!itemDatabase.TryGetValue(itemName, out itemDefinition) || itemDefinition.Costs == null)
			{
				continue;
			}
			for (int costIndex = 0; costIndex < itemDefinition.Costs.Length; costIndex++)
			{
				IConstructionCost cost = itemDefinition.Costs[costIndex];
				if (cost == null)
				{
					continue;
				}
				float value = DepartmentOfTheTreasury.GetProductionCostWithBonus(unit.SimulationObject, itemDefinition, cost, true);
				int resourceIndex = resourceNames.IndexOf(cost.ResourceName);
				if (resourceIndex < 0)
				{
					resourceNames.Add(cost.ResourceName);
					values.Add(value);
				}
				else
				{
					values[resourceIndex] += value;
				}
			}
		}
		ConstructionCost[] costs = new ConstructionCost[resourceNames.Count];
		for (int index = 0; index < costs.Length; index++)
		{
			costs[index] = new ConstructionCost(resourceNames[index], values[index], true, false);
		}
		return costs;
	}

	/// <summary>
	/// Tells the panels that an army action of the empire was switched on or off.
	/// </summary>
	private void OnArmyActionStateChange()
	{
		if (this.ArmyActionStateChange != null)
		{
			this.ArmyActionStateChange(this, EventArgs.Empty);
		}
	}
}
