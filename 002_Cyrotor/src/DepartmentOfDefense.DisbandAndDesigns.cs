using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Simulation;

/// <summary>
/// The department of defense's processors of the orders that disband units and armies, create
/// and edit unit designs, move a single unit out to a new army and heal units.
/// </summary>
public partial class DepartmentOfDefense
{
	/// <summary>
	/// Only standard units of the empire's garrisons may be disbanded (a hero is unassigned, not
	/// disbanded), and none of an army that is locked or in a battle.
	/// </summary>
	private bool DisbandUnitsPreprocessor(OrderDisbandUnits order)
	{
		return this.CanDisbandUnits(order.UnitGuids, false);
	}

	private IEnumerator DisbandUnitsProcessor(OrderDisbandUnits order)
	{
		this.DisbandUnits(order.UnitGuids);
		yield break;
	}

	/// <summary>
	/// Units just produced may stand in no garrison yet.
	/// </summary>
	private bool DisbandProducedUnitsPreprocessor(OrderDisbandProducedUnits order)
	{
		return this.CanDisbandUnits(order.UnitGuids, true);
	}

	private IEnumerator DisbandProducedUnitsProcessor(OrderDisbandProducedUnits order)
	{
		this.DisbandUnits(order.UnitGuids);
		yield break;
	}

	private bool DisbandArmyPreprocessor(OrderDisbandArmy order)
	{
		Army army = this.GetArmy(order.ArmyGuid);
		if (army == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the army is not one of the empire's.");
			return false;
		}
		if (army.IsLocked || army.IsInEncounter)
		{
			Diagnostics.LogError("Order preprocessing failed because the army is locked or in a battle.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// The units are unregistered and disposed; removing the army unassigns its hero.
	/// </summary>
	private IEnumerator DisbandArmyProcessor(OrderDisbandArmy order)
	{
		Army army = this.GetArmy(order.ArmyGuid);
		if (army == null)
		{
			yield break;
		}
		for (int index = army.StandardUnits.Count - 1; index >= 0; index--)
		{
			Unit unit = army.StandardUnits[index];
			army.RemoveUnit(unit);
			this.DisposeUnit(unit);
		}
		this.RemoveArmy(army);
	}

	/// <summary>
	/// A new design needs a unit body the empire may use, a name no design of the empire has, and
	/// an equipment set that fits the body.
	/// </summary>
	private bool CreateUnitDesignPreprocessor(OrderCreateUnitDesign order)
	{
		UnitBodyDefinition unitBodyDefinition = this.availableUnitBodyDefinitions.Find((UnitBodyDefinition match) => match.Name == order.UnitBodyDefinitionName);
		if (unitBodyDefinition == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the unit body '{0}' is not available.", new object[] { order.UnitBodyDefinitionName });
			return false;
		}
		if (string.IsNullOrEmpty(order.UserDefinedName) || order.UserDefinedName.Trim().Length == 0 || this.IsUnitDesignNameUsed(order.UserDefinedName))
		{
			Diagnostics.LogError("Order preprocessing failed because the unit design name is empty or already used.");
			return false;
		}
		if (!this.CheckWhetherUnitDesignMatchUnitBodyEquipmentSet(unitBodyDefinition, order.UnitEquipmentSet))
		{
			Diagnostics.LogError("Order preprocessing failed because the equipment set doesn't fit the unit body.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// The design takes the next free model, at revision 0; its name is made from the body and the
	/// model.
	/// </summary>
	private IEnumerator CreateUnitDesignProcessor(OrderCreateUnitDesign order)
	{
		UnitDesign named = new UnitDesign
		{
			UnitBodyDefinitionReference = new Cyrotor.Unity.Xml.XmlNamedReference(order.UnitBodyDefinitionName),
			Model = this.nextAvailableUnitDesignModelId
		};
		UnitDesign unitDesign = new UnitDesign(named.GenerateName())
		{
			UnitBodyDefinitionReference = named.UnitBodyDefinitionReference,
			UnitEquipmentSet = (UnitEquipmentSet)order.UnitEquipmentSet.Clone(),
			UserDefinedName = order.UserDefinedName.Trim()
		};
		this.RegisterUnitDesign(unitDesign, DepartmentOfDefense.UnitDesignState.Available);
		yield break;
	}

	/// <summary>
	/// Only the latest revision of an available design may be edited, with an equipment set that
	/// fits its body; the new revision is given here.
	/// </summary>
	private bool EditUnitDesignPreprocessor(OrderEditUnitDesign order)
	{
		UnitDesign unitDesign;
		if (!this.TryGetEditedUnitDesign(order, out unitDesign) || !this.availableUnitDesigns.Contains(unitDesign))
		{
			Diagnostics.LogError("Order preprocessing failed because the unit design #{0}.{1} is not the latest available revision.", new object[] { order.UnitDesignModel, order.UnitDesignModelRevision });
			return false;
		}
		order.UnitDesignModelRevision = unitDesign.ModelRevision + 1u;
		return true;
	}

	/// <summary>
	/// The new revision outdates the older one; the units built on it keep it until refitted.
	/// </summary>
	private IEnumerator EditUnitDesignProcessor(OrderEditUnitDesign order)
	{
		UnitDesign unitDesign;
		if (this.TryGetValue(order.UnitDesignModel, out unitDesign))
		{
			this.AddUnitDesign(this.CreateRevision(unitDesign, order), order.UnitDesignModel, DepartmentOfDefense.UnitDesignState.Available);
		}
		yield break;
	}

	/// <summary>
	/// A hero's design is edited as a refit of the hero: where the refit is allowed and the empire
	/// can pay for the new items.
	/// </summary>
	private bool EditHeroUnitDesignPreprocessor(OrderEditHeroUnitDesign order)
	{
		UnitDesign unitDesign;
		Unit hero = this.GetHeroOfDesign(order.UnitDesignModel);
		if (hero == null || !this.TryGetEditedUnitDesign(order, out unitDesign) || !this.hiddenUnitDesigns.Contains(unitDesign))
		{
			Diagnostics.LogError("Order preprocessing failed because the unit design #{0}.{1} is not the latest design of a hero of the empire.", new object[] { order.UnitDesignModel, order.UnitDesignModelRevision });
			return false;
		}
		ConstructionCost[] costs = this.GetRetrofitCosts(hero, this.CreateRevision(unitDesign, order));
		if (this.CheckRetrofitPrerequisites(hero, costs) != DepartmentOfDefense.CheckRetrofitPrerequisitesResult.Ok || !base.Empire.GetAgency<DepartmentOfTheTreasury>().CanAfford(costs))
		{
			Diagnostics.LogError("Order preprocessing failed because the hero can't be refitted or the empire can't afford it.");
			return false;
		}
		order.UnitDesignModelRevision = unitDesign.ModelRevision + 1u;
		return true;
	}

	private IEnumerator EditHeroUnitDesignProcessor(OrderEditHeroUnitDesign order)
	{
		UnitDesign unitDesign;
		Unit hero = this.GetHeroOfDesign(order.UnitDesignModel);
		if (hero == null || !this.TryGetValue(order.UnitDesignModel, out unitDesign))
		{
			yield break;
		}
		UnitDesign revision = this.CreateRevision(unitDesign, order);
		DepartmentOfTheTreasury departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		foreach (ConstructionCost cost in this.GetRetrofitCosts(hero, revision))
		{
			departmentOfTheTreasury.TryTransferResources(base.Empire.SimulationObject, cost.ResourceName, -cost.GetValue(base.Empire.SimulationObject));
		}
		this.AddUnitDesign(revision, order.UnitDesignModel, DepartmentOfDefense.UnitDesignState.Hidden);
		DepartmentOfDefense.RemoveEquipmentSet(hero);
		hero.UnitDesign = revision;
		DepartmentOfDefense.ApplyEquipmentSet(hero);
		hero.Refresh(false);
	}

	private bool TransferSolitaryUnitToNewArmyPreprocessor(OrderTransferSolitaryUnitToNewArmy order)
	{
		return this.TransferGarrisonToNewArmyPreprocessor(order);
	}

	private IEnumerator TransferSolitaryUnitToNewArmyProcessor(OrderTransferSolitaryUnitToNewArmy order)
	{
		return this.TransferGarrisonToNewArmyProcessor(order);
	}

	private bool TransferSeafaringUnitToNewArmyPreprocessor(OrderTransferSeafaringUnitToNewArmy order)
	{
		return this.TransferGarrisonToNewArmyPreprocessor(order);
	}

	private IEnumerator TransferSeafaringUnitToNewArmyProcessor(OrderTransferSeafaringUnitToNewArmy order)
	{
		return this.TransferGarrisonToNewArmyProcessor(order);
	}

	/// <summary>
	/// The instant heal: units of the empire that have the ability, are wounded and have an action
	/// point left, when the empire can pay for the health they lack.
	/// </summary>
	private bool HealUnitsPreprocessor(OrderHealUnits order)
	{
		List<Unit> units = new List<Unit>();
		for (int index = 0; index < order.UnitGUIDs.Length; index++)
		{
			Unit unit = this.GetUnitByGUID(order.UnitGUIDs[index]);
			if (unit == null || !unit.IsWounded() || !unit.CheckUnitAbility(UnitAbility.UnitAbilityInstantHeal, -1) || !unit.HasEnoughActionPointLeft(1))
			{
				Diagnostics.LogError("Order preprocessing failed because the unit #{0} can't be healed.", new object[] { order.UnitGUIDs[index] });
				return false;
			}
			units.Add(unit);
		}
		DepartmentOfTheTreasury departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		if (!departmentOfTheTreasury.CanAfford(departmentOfTheTreasury.GetUnitHealCost(units)))
		{
			Diagnostics.LogError("Order preprocessing failed because the empire can't afford the heal.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// The units are healed to their maximum health; each spends an action point.
	/// </summary>
	private IEnumerator HealUnitsProcessor(OrderHealUnits order)
	{
		List<Unit> units = new List<Unit>();
		for (int index = 0; index < order.UnitGUIDs.Length; index++)
		{
			Unit unit = this.GetUnitByGUID(order.UnitGUIDs[index]);
			if (unit != null)
			{
				units.Add(unit);
			}
		}
		DepartmentOfTheTreasury departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		ConstructionCost cost = departmentOfTheTreasury.GetUnitHealCost(units);
		departmentOfTheTreasury.TryTransferResources(base.Empire.SimulationObject, cost.ResourceName, -cost.GetValue(base.Empire.SimulationObject));
		DepartmentOfDefense.HealUnits(units, 1f);
		foreach (Unit unit in units)
		{
			ArmyAction.SpendSomeNumberOfActionPoints(unit, 1f);
		}
		yield break;
	}

	private bool CanDisbandUnits(GameEntityGUID[] unitGuids, bool produced)
	{
		if (unitGuids.Length == 0)
		{
			Diagnostics.LogError("Order preprocessing failed because no unit is disbanded.");
			return false;
		}
		for (int index = 0; index < unitGuids.Length; index++)
		{
			Unit unit = this.GetDisbandedUnit(unitGuids[index]);
			Garrison garrison = (unit != null) ? unit.Garrison : null;
			if (unit == null || unit.IsHero() || (garrison == null && !produced) || (garrison != null && garrison.Empire != base.Empire))
			{
				Diagnostics.LogError("Order preprocessing failed because the unit #{0} is not a standard unit of the empire.", new object[] { unitGuids[index] });
				return false;
			}
			Army army = garrison as Army;
			if (army != null && (army.IsLocked || army.IsInEncounter))
			{
				Diagnostics.LogError("Order preprocessing failed because the army of the unit #{0} is locked or in a battle.", new object[] { unitGuids[index] });
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Takes the units out of their garrisons and disposes of them; an army left empty is removed,
	/// the other garrisons are refreshed.
	/// </summary>
	private void DisbandUnits(GameEntityGUID[] unitGuids)
	{
		List<Garrison> garrisons = new List<Garrison>();
		for (int index = 0; index < unitGuids.Length; index++)
		{
			Unit unit = this.GetDisbandedUnit(unitGuids[index]);
			if (unit == null)
			{
				continue;
			}
			Garrison garrison = unit.Garrison;
			if (garrison != null)
			{
				garrison.RemoveUnit(unit);
				if (!garrisons.Contains(garrison))
				{
					garrisons.Add(garrison);
				}
			}
			this.DisposeUnit(unit);
		}
		foreach (Garrison garrison in garrisons)
		{
			Army army = garrison as Army;
			if (army != null && army.IsEmpty && this.armies.Contains(army))
			{
				this.RemoveArmy(army);
			}
			else
			{
				garrison.Refresh(false);
			}
		}
	}

	/// <summary>
	/// A unit of the empire's garrisons, or else a registered unit (one just produced stands in no
	/// garrison).
	/// </summary>
	private Unit GetDisbandedUnit(GameEntityGUID guid)
	{
		Unit unit = this.GetUnitByGUID(guid);
		IGameEntity gameEntity;
		if (unit == null && this.GameEntityRepositoryService != null && this.GameEntityRepositoryService.TryGetValue(guid, out gameEntity))
		{
			unit = gameEntity as Unit;
		}
		return unit;
	}

	private void DisposeUnit(Unit unit)
	{
		if (this.GameEntityRepositoryService != null)
		{
			this.GameEntityRepositoryService.Unregister(unit);
		}
		unit.Dispose();
	}

	private bool TryGetValue(uint model, out UnitDesign unitDesign)
	{
		return ((IUnitDesignDatabase)this).TryGetValue(model, out unitDesign, false);
	}

	/// <summary>
	/// The latest design of the order's model, when the order names that revision.
	/// </summary>
	private bool TryGetEditedUnitDesign(OrderEditUnitDesign order, out UnitDesign unitDesign)
	{
		return this.TryGetValue(order.UnitDesignModel, out unitDesign) && unitDesign.ModelRevision == order.UnitDesignModelRevision && unitDesign.UnitBodyDefinition != null && this.CheckWhetherUnitDesignMatchUnitBodyEquipmentSet(unitDesign.UnitBodyDefinition, order.UnitEquipmentSet);
	}

	/// <summary>
	/// A copy of the design at the order's revision, with the order's equipment set.
	/// </summary>
	private UnitDesign CreateRevision(UnitDesign unitDesign, OrderEditUnitDesign order)
	{
		UnitDesign revision = (UnitDesign)unitDesign.Clone();
		revision.ModelRevision = order.UnitDesignModelRevision;
		revision.UnitEquipmentSet = (UnitEquipmentSet)order.UnitEquipmentSet.Clone();
		return revision;
	}

	private Unit GetHeroOfDesign(uint model)
	{
		foreach (Unit hero in base.Empire.GetAgency<DepartmentOfEducation>().Heroes)
		{
			if (hero.UnitDesign != null && hero.UnitDesign.Model == model)
			{
				return hero;
			}
		}
		return null;
	}

	/// <summary>
	/// Whether a design of the empire has that name or was given it by the player (the panel also
	/// compares the localized names, which only a client has); the case is ignored.
	/// </summary>
	private bool IsUnitDesignNameUsed(string name)
	{
		string text = name.Trim().ToLower();
		foreach (UnitDesign unitDesign in ((IUnitDesignDatabase)this).GetRegisteredUnitDesignsAsEnumerable())
		{
			if (unitDesign.Name.ToString().ToLower() == text || (unitDesign.UserDefinedName != null && unitDesign.UserDefinedName.Trim().ToLower() == text))
			{
				return true;
			}
		}
		return false;
	}
}
