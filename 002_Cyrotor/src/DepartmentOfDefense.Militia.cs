using System.Collections;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Game;

/// <summary>
/// The department of defense's processors of an attack on a city, of the portable forge a hero
/// turns on for its army, and of the militia units a city gains or loses at the turn's start.
/// </summary>
public partial class DepartmentOfDefense
{
	/// <summary>
	/// An attack on a city is an attack whose defender is the city: the same checks, and the
	/// server creates the encounter between the army and the city.
	/// </summary>
	private bool AttackCityPreprocessor(OrderAttackCity order)
	{
		IGameEntity gameEntity;
		if (this.GameEntityRepositoryService == null || !this.GameEntityRepositoryService.TryGetValue(order.DefenderGUID, out gameEntity) || !(gameEntity is City))
		{
			Diagnostics.LogError("Order preprocessing failed because the defender is not a city.");
			return false;
		}
		return this.AttackPreprocessor(order);
	}

	/// <summary>
	/// The hero of an army of the empire, with the portable forge ability, turns the forge on,
	/// outside the regions of the empire's own cities, once, spending the action points the order
	/// carries.
	/// </summary>
	private bool EnablePortableForgeOnArmyPreprocessor(OrderEnablePortableForgeOnArmy order)
	{
		if (!this.CanToggle(order.ArmyGuid))
		{
			return false;
		}
		Army army = this.GetArmy(order.ArmyGuid);
		if (army.Hero == null || !army.Hero.CheckUnitAbility(UnitAbility.ReadonlyPortableForge, -1))
		{
			Diagnostics.LogError("Order preprocessing failed because the army has no hero with a portable forge.");
			return false;
		}
		if (army.PortableForgeActive)
		{
			Diagnostics.LogError("Order preprocessing failed because the army's portable forge is already active.");
			return false;
		}
		Region region = (this.WorldPositionningService != null) ? this.WorldPositionningService.GetRegion(army.WorldPosition) : null;
		if (region != null && region.City != null && region.City.Empire.Index == base.Empire.Index)
		{
			Diagnostics.LogError("Order preprocessing failed because the army stands in a region of the empire's own city.");
			return false;
		}
		if (order.NumberOfActionPointsToSpend > 0f && army.GetPropertyValue(SimulationProperties.MaximumNumberOfActionPoints) - army.GetPropertyValue(SimulationProperties.ActionPointsSpent) < order.NumberOfActionPointsToSpend)
		{
			Diagnostics.LogError("Order preprocessing failed because the army has not enough action points left.");
			return false;
		}
		return true;
	}

	private IEnumerator EnablePortableForgeOnArmyProcessor(OrderEnablePortableForgeOnArmy order)
	{
		Army army = this.GetArmy(order.ArmyGuid);
		if (army == null)
		{
			yield break;
		}
		if (order.NumberOfActionPointsToSpend > 0f)
		{
			ArmyAction.SpendSomeNumberOfActionPoints(army, order.NumberOfActionPointsToSpend);
		}
		army.PortableForgeActive = true;
		this.OnArmyActionStateChange();
	}

	/// <summary>
	/// The city's militia gains a unit of the best militia design under each GUID of the order
	/// (the interior gives them when it posts the order).
	/// </summary>
	private bool CreateMilitiaUnitsPreprocessor(OrderCreateMilitiaUnits order)
	{
		if (this.GetMilitiaCity(order.CityGameEntityGUID) == null || order.GameEntityGUIDs == null || order.GameEntityGUIDs.Length == 0)
		{
			Diagnostics.LogError("Order preprocessing failed because the city is not one of the empire's or no unit is given.");
			return false;
		}
		if (this.FindBestUnitDesignAvailableForMilitiaUnits() == null)
		{
			Diagnostics.LogError("Order preprocessing failed because there is no unit design for the militia.");
			return false;
		}
		return true;
	}

	private IEnumerator CreateMilitiaUnitsProcessor(OrderCreateMilitiaUnits order)
	{
		City city = this.GetMilitiaCity(order.CityGameEntityGUID);
		UnitDesign unitDesign = this.FindBestUnitDesignAvailableForMilitiaUnits();
		if (city == null || unitDesign == null)
		{
			yield break;
		}
		for (int index = 0; index < order.GameEntityGUIDs.Length; index++)
		{
			this.CreateMilitiaUnitIntoGarrison(order.GameEntityGUIDs[index], unitDesign, city.Militia);
		}
	}

	/// <summary>
	/// The militia units of the order leave the city's militia and the game.
	/// </summary>
	private bool DestroyMilitiaUnitsPreprocessor(OrderDestroyMilitiaUnits order)
	{
		City city = this.GetMilitiaCity(order.CityGameEntityGUID);
		if (city == null || order.GameEntityGUIDs == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the city is not one of the empire's.");
			return false;
		}
		if (order.GameEntityGUIDs.Any((GameEntityGUID guid) => !city.Militia.StandardUnits.Any((Unit unit) => unit.GUID == guid)))
		{
			Diagnostics.LogError("Order preprocessing failed because a unit is not in the city's militia.");
			return false;
		}
		return true;
	}

	private IEnumerator DestroyMilitiaUnitsProcessor(OrderDestroyMilitiaUnits order)
	{
		City city = this.GetMilitiaCity(order.CityGameEntityGUID);
		if (city == null)
		{
			yield break;
		}
		foreach (GameEntityGUID guid in order.GameEntityGUIDs)
		{
			Unit unit = city.Militia.StandardUnits.FirstOrDefault((Unit candidate) => candidate.GUID == guid);
			if (unit == null)
			{
				continue;
			}
			city.Militia.RemoveUnit(unit);
			if (this.GameEntityRepositoryService != null)
			{
				this.GameEntityRepositoryService.Unregister(unit);
			}
			unit.Dispose();
		}
		city.Militia.Refresh(false);
	}

	private City GetMilitiaCity(GameEntityGUID cityGuid)
	{
		IGameEntity gameEntity;
		if (this.GameEntityRepositoryService == null || !this.GameEntityRepositoryService.TryGetValue(cityGuid, out gameEntity))
		{
			return null;
		}
		City city = gameEntity as City;
		return (city != null && city.Empire == base.Empire && city.Militia != null) ? city : null;
	}
}
