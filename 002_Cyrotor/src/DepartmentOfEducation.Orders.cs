using System.Collections;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The department of education's processors of the orders on the empire's heroes: assign a hero
/// to a garrison (or take it back), raise one of its skills, make a hero of a profile, remove one;
/// and on the units the seasons change: force shifters out of their season's form, immolate
/// units in a heat wave.
/// </summary>
[OrderProcessor(typeof(OrderChangeHeroAssignment), "ChangeHeroAssignment")]
[OrderProcessor(typeof(OrderUnlockUnitSkillLevel), "UnlockUnitSkillLevel")]
[OrderProcessor(typeof(OrderGenerateHero), "GenerateHero")]
[OrderProcessor(typeof(OrderRemoveHero), "RemoveHero")]
[OrderProcessor(typeof(OrderForceShiftUnits), "ForceShiftUnits")]
[OrderProcessor(typeof(OrderImmolateUnits), "ImmolateUnits")]
public partial class DepartmentOfEducation
{
	/// <summary>
	/// A hero of the empire goes to an army or a city of the empire that is not in a battle
	/// (GUID zero: back to the pool), when the rules of assignment allow it (not locked, not
	/// captive, no siege holding it in or out) and, for a spy, when it may be called back.
	/// </summary>
	private bool ChangeHeroAssignmentPreprocessor(OrderChangeHeroAssignment order)
	{
		Unit hero = this.heroes.Find((Unit match) => match.GUID == order.HeroGuid);
		if (hero == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the hero is not one of the empire's.");
			return false;
		}
		DepartmentOfIntelligence departmentOfIntelligence = base.Empire.GetAgency<DepartmentOfIntelligence>();
		if (departmentOfIntelligence != null && !departmentOfIntelligence.CanUnassignSpy(hero))
		{
			Diagnostics.LogError("Order preprocessing failed because the spy cannot leave the besieged city it spies.");
			return false;
		}
		Garrison garrison = null;
		if (order.AssignmentGUID != GameEntityGUID.Zero)
		{
			garrison = this.GetGarrison(order.AssignmentGUID);
			if (garrison == null)
			{
				Diagnostics.LogError("Order preprocessing failed because the assignment is not an army or a city of the empire.");
				return false;
			}
			if (garrison.IsInEncounter || (hero.Garrison != null && hero.Garrison.IsInEncounter))
			{
				Diagnostics.LogError("Order preprocessing failed because the garrison is locked in a battle.");
				return false;
			}
		}
		if (!DepartmentOfEducation.CanAssignHeroTo(hero, garrison))
		{
			Diagnostics.LogError("Order preprocessing failed because the hero cannot be assigned there.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// A spy is called back first; the hero leaves its garrison and takes the new one's lead
	/// (whose former hero goes back to the pool).
	/// </summary>
	private IEnumerator ChangeHeroAssignmentProcessor(OrderChangeHeroAssignment order)
	{
		Unit hero = this.heroes.Find((Unit match) => match.GUID == order.HeroGuid);
		if (hero == null)
		{
			yield break;
		}
		DepartmentOfIntelligence departmentOfIntelligence = base.Empire.GetAgency<DepartmentOfIntelligence>();
		if (departmentOfIntelligence != null)
		{
			departmentOfIntelligence.StopInfiltration(hero);
		}
		this.UnassignHero(hero);
		Garrison garrison = (order.AssignmentGUID != GameEntityGUID.Zero) ? this.GetGarrison(order.AssignmentGUID) : null;
		if (garrison != null)
		{
			garrison.SetHero(hero);
		}
	}

	/// <summary>
	/// A unit of the empire (a hero) takes a skill of the database, up to a level the skill has,
	/// above the one it holds, when the skill is unlockable for it and its unspent skill points
	/// cover the levels gained.
	/// </summary>
	private bool UnlockUnitSkillLevelPreprocessor(OrderUnlockUnitSkillLevel order)
	{
		Unit unit = this.GetEmpireUnit(order.UnitGuid);
		if (unit == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the unit is not one of the empire's.");
			return false;
		}
		IDatabase<UnitSkill> database = Databases.GetDatabase<UnitSkill>(false);
		UnitSkill unitSkill;
		if (database == null || !database.TryGetValue(order.UnitSkillName, out unitSkill) || order.UnitSkillLevel < 0 || order.UnitSkillLevel >= unitSkill.LevelCount)
		{
			Diagnostics.LogError("Order preprocessing failed because the skill '{0}' has no level {1}.", order.UnitSkillName, order.UnitSkillLevel);
			return false;
		}
		int currentLevel = unit.GetSkillLevel(order.UnitSkillName);
		if (order.UnitSkillLevel <= currentLevel || !DepartmentOfEducation.IsUnitSkillUnlockable(unit, order.UnitSkillName))
		{
			Diagnostics.LogError("Order preprocessing failed because the skill '{0}' cannot be raised to level {1}.", order.UnitSkillName, order.UnitSkillLevel);
			return false;
		}
		float skillPointsLeft = unit.GetPropertyValue(SimulationProperties.MaximumSkillPoints) - unit.GetPropertyValue(SimulationProperties.SkillPointsSpent);
		if (skillPointsLeft < order.UnitSkillLevel - currentLevel)
		{
			Diagnostics.LogError("Order preprocessing failed because the unit has not enough skill points left.");
			return false;
		}
		return true;
	}

	private IEnumerator UnlockUnitSkillLevelProcessor(OrderUnlockUnitSkillLevel order)
	{
		Unit unit = this.GetEmpireUnit(order.UnitGuid);
		if (unit != null)
		{
			unit.UnlockSkill(order.UnitSkillName, order.UnitSkillLevel);
		}
		yield break;
	}

	/// <summary>
	/// A hero profile of the database; the server gives the new hero its GUID.
	/// </summary>
	private bool GenerateHeroPreprocessor(OrderGenerateHero order)
	{
		if (DepartmentOfEducation.GetHeroProfile(order.UnitProfileName) == null)
		{
			Diagnostics.LogError("Order preprocessing failed because '{0}' is not a hero profile.", order.UnitProfileName);
			return false;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = DepartmentOfEducation.GetGameEntityRepositoryService();
		if (gameEntityRepositoryService == null)
		{
			Diagnostics.LogError("Order preprocessing failed because there is no game entity repository to give the hero a GUID.");
			return false;
		}
		order.HeroGUID = gameEntityRepositoryService.GenerateGUID();
		return true;
	}

	/// <summary>
	/// The hero joins the empire's pool of heroes.
	/// </summary>
	private IEnumerator GenerateHeroProcessor(OrderGenerateHero order)
	{
		UnitProfile unitProfile = DepartmentOfEducation.GetHeroProfile(order.UnitProfileName);
		if (unitProfile == null)
		{
			yield break;
		}
		Unit hero = this.CreateHero(order.HeroGUID, unitProfile);
		IGameEntityRepositoryService gameEntityRepositoryService = DepartmentOfEducation.GetGameEntityRepositoryService();
		if (hero != null && gameEntityRepositoryService != null)
		{
			gameEntityRepositoryService.Register(hero);
		}
	}

	private bool RemoveHeroPreprocessor(OrderRemoveHero order)
	{
		if (!this.heroes.Exists((Unit match) => match.GUID == order.HeroGUID))
		{
			Diagnostics.LogError("Order preprocessing failed because the hero is not one of the empire's.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// The hero is called back if it spies, leaves its garrison and the empire's heroes, and is
	/// gone from the game.
	/// </summary>
	private IEnumerator RemoveHeroProcessor(OrderRemoveHero order)
	{
		Unit hero = this.heroes.Find((Unit match) => match.GUID == order.HeroGUID);
		if (hero == null)
		{
			yield break;
		}
		DepartmentOfIntelligence departmentOfIntelligence = base.Empire.GetAgency<DepartmentOfIntelligence>();
		if (departmentOfIntelligence != null)
		{
			departmentOfIntelligence.StopInfiltration(hero);
		}
		this.UnassignHero(hero);
		this.RemoveHero(hero);
		IGameEntityRepositoryService gameEntityRepositoryService = DepartmentOfEducation.GetGameEntityRepositoryService();
		if (gameEntityRepositoryService != null)
		{
			gameEntityRepositoryService.Unregister(hero.GUID);
		}
		hero.Dispose();
	}

	/// <summary>
	/// Units of the empire, each a shifter in its season's form, once the empire has researched
	/// the winter shifters' orb unlock; the empire pays their force shifting cost in orbs.
	/// </summary>
	private bool ForceShiftUnitsPreprocessor(OrderForceShiftUnits order)
	{
		Unit[] units = (order.ShiftingUnitGuids ?? new GameEntityGUID[0]).Select((GameEntityGUID guid) => this.GetEmpireUnit(guid)).ToArray();
		if (units.Length == 0 || units.Any((Unit unit) => unit == null || !unit.IsShifter() || !unit.IsInCurrentSeasonForm()))
		{
			Diagnostics.LogError("Order preprocessing failed because a unit is not a shifter of the empire in its season's form.");
			return false;
		}
		DepartmentOfScience departmentOfScience = base.Empire.GetAgency<DepartmentOfScience>();
		if (departmentOfScience == null || departmentOfScience.GetTechnologyState("TechnologyDefinitionOrbUnlock17WinterShifters") != DepartmentOfScience.ConstructibleElement.State.Researched)
		{
			Diagnostics.LogError("Order preprocessing failed because the empire cannot force shifters yet.");
			return false;
		}
		DepartmentOfTheTreasury departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		if (!departmentOfTheTreasury.CanAfford(departmentOfTheTreasury.GetUnitForceShiftingCost(units)))
		{
			Diagnostics.LogError("Order preprocessing failed because the empire cannot pay the force shifting.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// The cost is paid, and each unit takes the form of the other season; its army tells it.
	/// </summary>
	private IEnumerator ForceShiftUnitsProcessor(OrderForceShiftUnits order)
	{
		Unit[] units = (order.ShiftingUnitGuids ?? new GameEntityGUID[0]).Select((GameEntityGUID guid) => this.GetEmpireUnit(guid)).Where((Unit unit) => unit != null).ToArray();
		DepartmentOfTheTreasury departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		ConstructionCost[] costs = departmentOfTheTreasury.GetUnitForceShiftingCost(units);
		for (int index = 0; index < costs.Length; index++)
		{
			departmentOfTheTreasury.TryTransferResources(base.Empire.SimulationObject, costs[index].ResourceName, -costs[index].GetValue(base.Empire.SimulationObject));
		}
		bool winter = Cyrotor.Unity.Simulation.SimulationGlobal.GlobalTagsContains(Season.ReadOnlyWinter);
		foreach (Unit unit in units)
		{
			unit.SetShiftingForm(!winter);
			Army army = unit.Garrison as Army;
			if (army != null)
			{
				army.ShiftingFormHasChange(true);
			}
		}
		yield break;
	}

	/// <summary>
	/// Units of the empire that may be immolated and are not yet, in an empire of the heat wave's
	/// faction trait, during a heat wave.
	/// </summary>
	private bool ImmolateUnitsPreprocessor(OrderImmolateUnits order)
	{
		Unit[] units = (order.ImmolateUnitGuids ?? new GameEntityGUID[0]).Select((GameEntityGUID guid) => this.GetEmpireUnit(guid)).ToArray();
		if (units.Length == 0 || units.Any((Unit unit) => unit == null || !unit.IsImmolableUnit() || unit.IsAlreadyImmolated()))
		{
			Diagnostics.LogError("Order preprocessing failed because a unit cannot be immolated.");
			return false;
		}
		IGameService gameService = Services.GetService<IGameService>();
		ISeasonService seasonService = (gameService != null && gameService.Game != null) ? gameService.Game.Services.GetService<ISeasonService>() : null;
		if (!base.Empire.SimulationObject.Tags.Contains("FactionTraitBrokenLordsHeatWave") || seasonService == null || seasonService.GetCurrentSeason() == null || seasonService.GetCurrentSeason().SeasonDefinition.SeasonType != Season.ReadOnlyHeatWave)
		{
			Diagnostics.LogError("Order preprocessing failed because the empire cannot immolate units now.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// Each unit takes the immolated descriptor (its tag alone when the database has none); its
	/// army tells it.
	/// </summary>
	private IEnumerator ImmolateUnitsProcessor(OrderImmolateUnits order)
	{
		IDatabase<Cyrotor.Unity.Simulation.SimulationDescriptor> database = Databases.GetDatabase<Cyrotor.Unity.Simulation.SimulationDescriptor>(false);
		Cyrotor.Unity.Simulation.SimulationDescriptor descriptor = null;
		if (database != null)
		{
			database.TryGetValue(Unit.TagImmolated, out descriptor);
		}
		foreach (Unit unit in (order.ImmolateUnitGuids ?? new GameEntityGUID[0]).Select((GameEntityGUID guid) => this.GetEmpireUnit(guid)))
		{
			if (unit == null || unit.IsAlreadyImmolated())
			{
				continue;
			}
			if (descriptor != null)
			{
				unit.AddDescriptor(descriptor, false);
			}
			else
			{
				unit.SimulationObject.Tags.AddTag(Unit.TagImmolated);
			}
			unit.Refresh(false);
			Army army = unit.Garrison as Army;
			if (army != null)
			{
				army.NotifyUnitsImmolated(true);
			}
		}
		yield break;
	}

	/// <summary>
	/// Takes the item out of the vault (a booster used up) and tells it.
	/// </summary>
	public bool RemoveVaultItem(GameEntityGUID guid)
	{
		VaultItem vaultItem = this.FirstOrDefault(guid);
		if (vaultItem == null)
		{
			return false;
		}
		this.vaultItems.Remove(vaultItem);
		this.OnVaultItemsCollectionChange(System.ComponentModel.CollectionChangeAction.Remove, vaultItem);
		return true;
	}

	private static UnitProfile GetHeroProfile(StaticString unitProfileName)
	{
		IDatabase<UnitProfile> database = Databases.GetDatabase<UnitProfile>(false);
		UnitProfile unitProfile;
		if (database == null || StaticString.IsNullOrEmpty(unitProfileName) || !database.TryGetValue(unitProfileName, out unitProfile) || !unitProfile.IsHero)
		{
			return null;
		}
		return unitProfile;
	}

	internal static IGameEntityRepositoryService GetGameEntityRepositoryService()
	{
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService == null || gameService.Game == null)
		{
			return null;
		}
		return gameService.Game.Services.GetService<IGameEntityRepositoryService>();
	}

	/// <summary>
	/// An army or a city of the empire.
	/// </summary>
	private Garrison GetGarrison(GameEntityGUID guid)
	{
		DepartmentOfDefense departmentOfDefense = base.Empire.GetAgency<DepartmentOfDefense>();
		Army army = (departmentOfDefense != null) ? departmentOfDefense.GetArmy(guid) : null;
		if (army != null)
		{
			return army;
		}
		DepartmentOfTheInterior departmentOfTheInterior = base.Empire.GetAgency<DepartmentOfTheInterior>();
		return (departmentOfTheInterior != null) ? departmentOfTheInterior.Cities.FirstOrDefault((City city) => city.GUID == guid) : null;
	}

	/// <summary>
	/// A hero of the empire, or a unit of one of its armies.
	/// </summary>
	private Unit GetEmpireUnit(GameEntityGUID guid)
	{
		Unit unit = this.heroes.Find((Unit match) => match.GUID == guid);
		if (unit != null)
		{
			return unit;
		}
		DepartmentOfDefense departmentOfDefense = base.Empire.GetAgency<DepartmentOfDefense>();
		if (departmentOfDefense == null)
		{
			return null;
		}
		return departmentOfDefense.Armies.SelectMany((Army army) => army.StandardUnits).FirstOrDefault((Unit match) => match.GUID == guid);
	}
}
