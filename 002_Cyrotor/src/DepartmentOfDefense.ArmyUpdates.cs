using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Utilities.Maps;

/// <summary>
/// The department of defense's rules on its armies as they move and fight: detection of
/// camouflaged armies, aspiration, device dismantling, orbs and map boosts picked up on the way,
/// healing, the cleanup of dead units after a fight, and the militia of the cities.
/// </summary>
public partial class DepartmentOfDefense
{
	/// <summary>
	/// The descriptor (and tag) of a point of interest pillaged to the end (its improvement gives
	/// nothing until it recovers).
	/// </summary>
	public static readonly StaticString PillageStatusDescriptor = new StaticString("PillageStatus");

	/// <summary>
	/// The tag of the unit designs whose units defend the cities (the militia).
	/// </summary>
	public static readonly StaticString TagMilitia = new StaticString("Militia");

	/// <summary>
	/// The property of a unit standing on a damaging terrain (lava, ...): the health it loses there.
	/// </summary>
	public static readonly StaticString TerrainDamage = new StaticString("TerrainDamage");

	private const string EnableDetectionRegistryPath = "Gameplay/Agencies/DepartmentOfDefense/EnableDetection";

	private const string RegenPerPacifiedVillageRegistryPath = "Gameplay/Agencies/DepartmentOfDefense/RegenPerPacifiedVillage";

	private IVisibilityService visibilityService;

	/// <summary>
	/// Whether camouflaged armies hide until an empire detects them (the registry says so).
	/// </summary>
	public bool EnableDetection
	{
		get
		{
			return Cyrotor.Unity.Runtime.Runtime.Registry != null && Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<bool>(DepartmentOfDefense.EnableDetectionRegistryPath, false);
		}
	}

	/// <summary>
	/// Adds the items of the unit's equipment set (each item once) to the unit: their descriptors
	/// it does not have yet.
	/// </summary>
	public static void ApplyEquipmentSet(Unit unit)
	{
		if (unit == null || unit.UnitDesign == null || unit.UnitDesign.UnitEquipmentSet == null || unit.UnitDesign.UnitEquipmentSet.Slots == null)
		{
			return;
		}
		IDatabase<ItemDefinition> itemDatabase = Databases.GetDatabase<ItemDefinition>(false);
		if (itemDatabase == null)
		{
			return;
		}
		List<StaticString> processedItems = new List<StaticString>();
		for (int index = 0; index < unit.UnitDesign.UnitEquipmentSet.Slots.Length; index++)
		{
			StaticString itemName = unit.UnitDesign.UnitEquipmentSet.Slots[index].ItemName.ToString().Split(DepartmentOfDefense.ItemSeparators)[0];
			if (StaticString.IsNullOrEmpty(itemName) || processedItems.Contains(itemName))
			{
				continue;
			}
			processedItems.Add(itemName);
			ItemDefinition itemDefinition;
			if (!itemDatabase.TryGetValue(itemName, out itemDefinition) || itemDefinition.Descriptors == null)
			{
				continue;
			}
			for (int descriptorIndex = 0; descriptorIndex < itemDefinition.Descriptors.Length; descriptorIndex++)
			{
				SimulationDescriptor descriptor = itemDefinition.Descriptors[descriptorIndex];
				if (descriptor != null && !unit.SimulationObject.Tags.Contains(descriptor.Name))
				{
					unit.AddDescriptor(descriptor, false);
				}
			}
		}
	}

	/// <summary>
	/// Takes off the unit what ApplyEquipmentSet gave it: the descriptors of the items of its
	/// equipment set (each item once), so that the set can be changed and applied again.
	/// </summary>
	public static void RemoveEquipmentSet(Unit unit)
	{
		if (unit == null || unit.UnitDesign == null || unit.UnitDesign.UnitEquipmentSet == null || unit.UnitDesign.UnitEquipmentSet.Slots == null)
		{
			return;
		}
		IDatabase<ItemDefinition> itemDatabase = Databases.GetDatabase<ItemDefinition>(false);
		if (itemDatabase == null)
		{
			return;
		}
		List<StaticString> processedItems = new List<StaticString>();
		for (int index = 0; index < unit.UnitDesign.UnitEquipmentSet.Slots.Length; index++)
		{
			StaticString itemName = unit.UnitDesign.UnitEquipmentSet.Slots[index].ItemName.ToString().Split(DepartmentOfDefense.ItemSeparators)[0];
			if (StaticString.IsNullOrEmpty(itemName) || processedItems.Contains(itemName))
			{
				continue;
			}
			processedItems.Add(itemName);
			ItemDefinition itemDefinition;
			if (!itemDatabase.TryGetValue(itemName, out itemDefinition) || itemDefinition.Descriptors == null)
			{
				continue;
			}
			for (int descriptorIndex = 0; descriptorIndex < itemDefinition.Descriptors.Length; descriptorIndex++)
			{
				SimulationDescriptor descriptor = itemDefinition.Descriptors[descriptorIndex];
				if (descriptor != null && unit.SimulationObject.Tags.Contains(descriptor.Name))
				{
					unit.RemoveDescriptorByName(descriptor.Name);
				}
			}
		}
	}

	/// <summary>
	/// Gives the design's equipment set every accessory slot of its default set (its body's) that
	/// it lacks, empty, so that the accessories can be chosen whatever the design was saved with.
	/// </summary>
	public static void ForceUnitEquipmentAccessoriesSlots(UnitDesign unitDesign)
	{
		if (unitDesign == null || unitDesign.UnitEquipmentSet == null || unitDesign.DefaultUnitEquipmentSet == null || unitDesign.DefaultUnitEquipmentSet.Slots == null)
		{
			return;
		}
		UnitEquipmentSet unitEquipmentSet = unitDesign.UnitEquipmentSet;
		List<UnitEquipmentSet.Slot> slots = new List<UnitEquipmentSet.Slot>(unitEquipmentSet.Slots ?? new UnitEquipmentSet.Slot[0]);
		UnitEquipmentSet.Slot[] defaultSlots = unitDesign.DefaultUnitEquipmentSet.Slots;
		for (int index = 0; index < defaultSlots.Length; index++)
		{
			UnitEquipmentSet.Slot defaultSlot = defaultSlots[index];
			if (defaultSlot.SlotType != UnitEquipmentSet.AccessoryType || slots.Exists((UnitEquipmentSet.Slot slot) => slot.Name == defaultSlot.Name))
			{
				continue;
			}
			defaultSlot.ItemName = StaticString.Empty;
			slots.Add(defaultSlot);
		}
		unitEquipmentSet.Slots = slots.ToArray();
	}

	/// <summary>
	/// An army may appear on the tile when it is a valid position that one of the movement
	/// capacities can stop on.
	/// </summary>
	public static bool CheckWhetherTargetPositionIsValidForUseAsArmySpawnLocation(WorldPosition worldPosition, PathfindingMovementCapacity movementCapacity)
	{
		if (!worldPosition.IsValid || DepartmentOfDefense.pathfindingServiceStatic == null)
		{
			return false;
		}
		PathfindingMovementCapacity tileCapacity = DepartmentOfDefense.pathfindingServiceStatic.GetTileMovementCapacity(worldPosition, PathfindingFlags.IgnoreFogOfWar);
		return (tileCapacity & movementCapacity) != PathfindingMovementCapacity.None;
	}

	/// <summary>
	/// One turn of healing: the unit regains the modifier's share of its maximum health, plus the
	/// registry's share per pacified village of the region, up to its maximum health.
	/// </summary>
	public static void RegenUnit(Unit unit, float regenModifier, int pacifiedVillageCount = 0)
	{
		if (unit == null)
		{
			return;
		}
		float maximumHealth = unit.GetPropertyValue(SimulationProperties.MaximumHealth);
		float health = unit.GetPropertyValue(SimulationProperties.Health);
		if (health >= maximumHealth)
		{
			return;
		}
		float perVillage = (Cyrotor.Unity.Runtime.Runtime.Registry == null) ? 0f : Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>(DepartmentOfDefense.RegenPerPacifiedVillageRegistryPath, 0f);
		float gain = maximumHealth * (regenModifier + Math.Max(0, pacifiedVillageCount) * perVillage);
		unit.SetPropertyBaseValue(SimulationProperties.Health, Math.Min(maximumHealth, health + Math.Max(0f, gain)));
		unit.Refresh(false);
	}

	/// <summary>
	/// Whether the empire's units heal when standing there: the region holding the position is the
	/// empire's own (its city, or its fortresses) and the empire's in-owned-region regeneration
	/// is positive.
	/// </summary>
	public bool CanBeHealedAtWorldPosition(WorldPosition worldPosition)
	{
		if (this.WorldPositionningService == null || !worldPosition.IsValid)
		{
			return false;
		}
		Region region = this.WorldPositionningService.GetRegion(worldPosition);
		if (region == null || region.Owner != base.Empire)
		{
			return false;
		}
		return base.Empire.GetPropertyValue(SimulationProperties.InOwnedRegionUnitRegenModifier) > 0f;
	}

	/// <summary>
	/// The best unit design the empire has for its militia: the newest available design tagged
	/// Militia, or else the newest available design.
	/// </summary>
	public UnitDesign FindBestUnitDesignAvailableForMilitiaUnits()
	{
		UnitDesign best = null;
		UnitDesign fallback = null;
		foreach (UnitDesign unitDesign in ((IUnitDesignDatabase)this).GetAvailableUnitDesignsAsEnumerable())
		{
			if (unitDesign == null || unitDesign is UnitProfile)
			{
				continue;
			}
			if (unitDesign.Tags.Contains(DepartmentOfDefense.TagMilitia))
			{
				if (best == null || unitDesign.Model > best.Model)
				{
					best = unitDesign;
				}
			}
			else if (fallback == null || unitDesign.Model > fallback.Model)
			{
				fallback = unitDesign;
			}
		}
		return best ?? fallback;
	}

	/// <summary>
	/// Takes the dead units (no health left) out of the garrison; they are unregistered and
	/// disposed, a dead hero is injured instead. An army left empty is removed.
	/// </summary>
	public void CleanGarrisonAfterEncounter(IGarrison garrison)
	{
		if (garrison == null)
		{
			return;
		}
		Unit[] units = garrison.StandardUnits.ToArray();
		for (int index = 0; index < units.Length; index++)
		{
			Unit unit = units[index];
			if (unit.GetPropertyValue(SimulationProperties.Health) > 0f)
			{
				continue;
			}
			garrison.RemoveUnit(unit);
			if (this.GameEntityRepositoryService != null)
			{
				this.GameEntityRepositoryService.Unregister(unit);
			}
			unit.Dispose();
		}
		Unit hero = garrison.Hero;
		if (hero != null && hero.GetPropertyValue(SimulationProperties.Health) <= 0f)
		{
			DepartmentOfEducation departmentOfEducation = base.Empire.GetAgency<DepartmentOfEducation>();
			if (departmentOfEducation != null)
			{
				departmentOfEducation.InjureHero(hero, true);
			}
		}
		Army army = garrison as Army;
		if (army != null && army.IsEmpty && this.armies.Contains(army))
		{
			this.RemoveArmy(army);
		}
	}

	/// <summary>
	/// Whether the army stands where the game's map boosts are, takes the boost there and updates
	/// the boosts its units carry.
	/// </summary>
	public void CheckArmyOnMapBoost(Army army)
	{
		if (army == null || this.GameService == null || this.GameService.Game == null)
		{
			return;
		}
		IMapBoostService mapBoostService = this.GameService.Game.Services.GetService<IMapBoostService>();
		if (mapBoostService != null)
		{
			MapBoost mapBoost = mapBoostService.GetMapBoostAtPosition(army.WorldPosition);
			if (mapBoost != null)
			{
				mapBoostService.ApplyBoostToArmy(army, mapBoost);
			}
		}
		army.CheckMapBoostOnUnits();
	}

	/// <summary>
	/// After water froze or thawed: the units of each army (seafaring ones aside) are embarked where their
	/// tile is now open water, and walk again where it is now ice.
	/// </summary>
	public void CheckArmiesOnFreezingTiles()
	{
		if (this.PathfindingService == null)
		{
			return;
		}
		for (int index = 0; index < this.Armies.Count; index++)
		{
			Army army = this.Armies[index];
			bool onWater = this.PathfindingService.GetTileMovementCapacity(army.WorldPosition, PathfindingFlags.None) == PathfindingMovementCapacity.Water;
			foreach (Unit unit in army.Units)
			{
				if (!unit.SimulationObject.Tags.Contains(DownloadableContent16.SeafaringUnit))
				{
					unit.SwitchToEmbarkedUnit(onWater);
				}
			}
			army.Refresh(false);
		}
	}

	/// <summary>
	/// Puts the shifters of the empire's armies in their winter form, or back in their usual one.
	/// </summary>
	public void ChangeWinterShifterForm(bool winterForm)
	{
		for (int index = 0; index < this.Armies.Count; index++)
		{
			Army army = this.Armies[index];
			bool changed = false;
			foreach (Unit unit in army.Units)
			{
				if (unit.IsShifter())
				{
					unit.SetShiftingForm(winterForm);
					changed = true;
				}
			}
			if (changed)
			{
				army.Refresh(false);
			}
		}
	}

	/// <summary>
	/// Checks the unit against damaging terrain: on a tile whose world effects hurt the units
	/// (DamageOnTerrain), it loses that much health.
	/// </summary>
	public void CheckUnitOnDamageableTerrain(Unit unit)
	{
		if (unit == null || unit.Garrison == null)
		{
			return;
		}
		float damage = unit.GetPropertyValue(DepartmentOfDefense.TerrainDamage);
		if (damage > 0f)
		{
			this.WoundUnit(unit, damage);
		}
	}

	/// <summary>
	/// Builds a militia unit of the design in the militia and registers it.
	/// </summary>
	internal void CreateMilitiaUnitIntoGarrison(GameEntityGUID guid, UnitDesign unitDesign, Militia militia)
	{
		Unit unit = DepartmentOfDefense.CreateUnitByDesign(guid, unitDesign);
		if (unit == null || militia == null)
		{
			return;
		}
		unit.Refresh(true);
		unit.UpdateExperienceReward(base.Empire);
		militia.AddUnit(unit);
		if (this.GameEntityRepositoryService != null)
		{
			this.GameEntityRepositoryService.Register(unit);
		}
		militia.Refresh(false);
	}

	/// <summary>
	/// Camouflage: an army with camouflage stays hidden while no other empire detects its tile.
	/// </summary>
	public void UpdateDetection(Army army)
	{
		if (army == null || army.SimulationObject == null || army.Empire == null)
		{
			return;
		}
		bool camouflaged = army.GetPropertyValue(SimulationProperties.LevelOfCamouflage) > 0f;
		if (camouflaged && this.visibilityService != null)
		{
			camouflaged = !this.visibilityService.IsWorldPositionDetected(army.WorldPosition, ~army.Empire.Bits);
		}
		army.SetCamouflaged(camouflaged);
	}

	/// <summary>
	/// Ends the army's aspiration of a point of interest.
	/// </summary>
	public void StopAspirating(Army army)
	{
		if (army == null || !army.IsAspirating)
		{
			return;
		}
		army.AspirateTarget = GameEntityGUID.Zero;
		army.LineOfSightDirty = true;
		army.Refresh(false);
		if (this.visibilityService != null)
		{
			this.visibilityService.NotifyVisibilityHasChanged(base.Empire as global::Empire);
		}
	}

	/// <summary>
	/// Ends the army's dismantling of the terraformation device.
	/// </summary>
	public void StopDismantelingDevice(Army army, TerraformDevice device)
	{
		if (army == null)
		{
			return;
		}
		army.DismantlingDeviceTarget = GameEntityGUID.Zero;
		if (device != null && device.DismantlingArmyGUID == army.GUID)
		{
			device.DismantlingArmyGUID = GameEntityGUID.Zero;
		}
		army.Refresh(false);
	}

	private void CheckArmyOnMapBoost(object sender, ArmyWorldPositionChangeEventArgs e)
	{
		this.CheckArmyOnMapBoost(sender as Army);
	}

	/// <summary>
	/// An army that leaves the device's tile or its neighbours stops dismantling it.
	/// </summary>
	private void CheckDismantlingDevice_OnWorldPositionChange(object sender, ArmyWorldPositionChangeEventArgs e)
	{
		Army army = sender as Army;
		if (army == null || !army.DismantlingDeviceTarget.IsValid || this.GameService == null || this.GameService.Game == null)
		{
			return;
		}
		ITerraformDeviceRepositoryService terraformDeviceRepositoryService = this.GameService.Game.Services.GetService<ITerraformDeviceRepositoryService>();
		TerraformDevice device = (terraformDeviceRepositoryService == null) ? null : (terraformDeviceRepositoryService[army.DismantlingDeviceTarget] as TerraformDevice);
		if (device == null || this.WorldPositionningService.GetDistance(army.WorldPosition, device.WorldPosition) > 1)
		{
			this.StopDismantelingDevice(army, device);
		}
	}

	/// <summary>
	/// An army that stops on a tile holding orbs collects them.
	/// </summary>
	private void CollectOrbs_OnWorldPositionChange(object sender, ArmyWorldPositionChangeEventArgs e)
	{
		Army army = sender as Army;
		if (army == null || this.GameService == null || this.GameService.Game == null)
		{
			return;
		}
		GridMap<byte> orbsMap = (this.GameService.Game as Game).World.Atlas.GetMap((string)WorldAtlas.Maps.Orbs) as GridMap<byte>;
		if (orbsMap == null || orbsMap.GetValue(army.WorldPosition) <= 0)
		{
			return;
		}
		IOrbService orbService = this.GameService.Game.Services.GetService<IOrbService>();
		if (orbService != null)
		{
			orbService.CollectOrbsAtPosition(army.WorldPosition, army, base.Empire as global::Empire);
		}
	}

	/// <summary>
	/// An aspirating army that leaves its target's region stops aspirating.
	/// </summary>
	private void UpdateAspirate_OnWorldPositionChange(object sender, ArmyWorldPositionChangeEventArgs e)
	{
		Army army = sender as Army;
		if (army == null || !army.IsAspirating)
		{
			return;
		}
		IGameEntity target;
		if (!this.GameEntityRepositoryService.TryGetValue(army.AspirateTarget, out target) || !(target is PointOfInterest) || this.WorldPositionningService.GetRegion(army.WorldPosition) != ((PointOfInterest)target).Region)
		{
			this.StopAspirating(army);
		}
	}

	private void UpdateDetection_OnRefreshed(object sender)
	{
		this.UpdateDetection(sender as Army);
	}

	private void UpdateDetection_OnWorldPositionChange(object sender, ArmyWorldPositionChangeEventArgs e)
	{
		this.UpdateDetection(sender as Army);
	}
}
