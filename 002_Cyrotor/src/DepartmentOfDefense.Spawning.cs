using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game;

/// <summary>
/// The department of defense's processors of the orders that start a battle (an attack, the
/// target lock the AI takes first), make armies and units appear or vanish (spawns of the AI,
/// the wildlings and the quests), and bring units out of an academy.
/// </summary>
public partial class DepartmentOfDefense
{
	/// <summary>
	/// An army of the empire that is not in a battle attacks a garrison of another empire that
	/// stands next to it (the step onto it passable as an attack takes it). Whether the relation
	/// with the defender's owner allows the attack is not refused here (the panel offers to
	/// declare war first): the server passes it on to the encounter it creates between the two (the
	/// assault of a city, its militia beside it, when the defender is a city).
	/// </summary>
	private bool AttackPreprocessor(OrderAttack order)
	{
		Army attacker = this.GetArmy(order.AttackerGUID);
		if (attacker == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the attacker is not an army of the empire.");
			return false;
		}
		if (attacker.IsInEncounter)
		{
			Diagnostics.LogError("Order preprocessing failed because the attacker is locked in a battle.");
			return false;
		}
		IGameEntity gameEntity;
		if (this.GameEntityRepositoryService == null || !this.GameEntityRepositoryService.TryGetValue(order.DefenderGUID, out gameEntity) || !(gameEntity is IGarrison) || !(gameEntity is IGameEntityWithWorldPosition))
		{
			Diagnostics.LogError("Order preprocessing failed because the defender is not a garrison.");
			return false;
		}
		IGarrison defender = (IGarrison)gameEntity;
		if (defender == attacker || defender.Empire == base.Empire)
		{
			Diagnostics.LogError("Order preprocessing failed because the defender is one of the empire's.");
			return false;
		}
		WorldPosition defenderPosition = ((IGameEntityWithWorldPosition)gameEntity).WorldPosition;
		if (this.WorldPositionningService != null && this.WorldPositionningService.GetDistance(attacker.WorldPosition, defenderPosition) > 1)
		{
			Diagnostics.LogError("Order preprocessing failed because the defender is not next to the attacker.");
			return false;
		}
		if (this.PathfindingService != null && !this.PathfindingService.IsTransitionPassable(attacker.WorldPosition, defenderPosition, attacker.GenerateContext().MovementCapacities, OrderAttack.AttackFlags))
		{
			Diagnostics.LogError("Order preprocessing failed because the attacker can't step onto the defender.");
			return false;
		}
		DepartmentOfForeignAffairs departmentOfForeignAffairs = base.Empire.GetAgency<DepartmentOfForeignAffairs>();
		bool isAttackAllowedByDiplomacy = attacker.IsPrivateers || departmentOfForeignAffairs == null || departmentOfForeignAffairs.CanAttack(gameEntity);
		PlayerController serverPlayerController = (base.Empire as global::Empire).PlayerControllers.Server;
		if (serverPlayerController != null)
		{
			City city = gameEntity as City;
			OrderCreateEncounter orderCreateEncounter = (city != null) ? new OrderCreateCityAssaultEncounter(this.GameEntityRepositoryService.GenerateGUID(), attacker.GUID, defender.GUID, city.GUID, (city.Militia != null) ? city.Militia.GUID : GameEntityGUID.Zero, false, isAttackAllowedByDiplomacy, EncounterOptionChoice.Manual) : new OrderCreateEncounter(this.GameEntityRepositoryService.GenerateGUID(), attacker.GUID, defender.GUID, false, isAttackAllowedByDiplomacy, EncounterOptionChoice.Manual);
			serverPlayerController.PostOrder(orderCreateEncounter);
		}
		return true;
	}

	/// <summary>
	/// A garrison of the empire that fought beside a parasite's victims raises as many undead: new
	/// units of its parasite unit's design, whose GUIDs the server gives.
	/// </summary>
	private bool CreateUndeadUnitsPreprocessor(OrderCreateUndeadUnits order)
	{
		IGameEntity gameEntity;
		IGarrison garrison = (this.GameEntityRepositoryService != null && this.GameEntityRepositoryService.TryGetValue(order.GarrisonGUID, out gameEntity)) ? gameEntity as IGarrison : null;
		if (garrison == null || garrison.Empire != base.Empire || order.UnitsToCreateCount <= 0 || DepartmentOfDefense.GetParasite(garrison) == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the garrison has no parasite to raise undead units.");
			return false;
		}
		order.GameEntityGUIDs = new GameEntityGUID[order.UnitsToCreateCount];
		for (int index = 0; index < order.GameEntityGUIDs.Length; index++)
		{
			order.GameEntityGUIDs[index] = this.GameEntityRepositoryService.GenerateGUID();
		}
		return true;
	}

	private IEnumerator CreateUndeadUnitsProcessor(OrderCreateUndeadUnits order)
	{
		IGameEntity gameEntity;
		IGarrison garrison = (order.GameEntityGUIDs != null && this.GameEntityRepositoryService.TryGetValue(order.GarrisonGUID, out gameEntity)) ? gameEntity as IGarrison : null;
		Unit parasite = (garrison != null) ? DepartmentOfDefense.GetParasite(garrison) : null;
		if (parasite == null)
		{
			yield break;
		}
		IEncounterRepositoryService encounterRepositoryService = this.GameService.Game.Services.GetService<IEncounterRepositoryService>();
		Encounter encounter;
		Contender contender = (encounterRepositoryService != null && encounterRepositoryService.TryGetValue(order.EncounterGUID, out encounter)) ? encounter.Contenders.Find((Contender match) => match.GUID == order.GarrisonGUID) : null;
		for (int index = 0; index < order.GameEntityGUIDs.Length; index++)
		{
			Unit unit = DepartmentOfDefense.CreateUnitByDesign(order.GameEntityGUIDs[index], parasite.UnitDesign);
			unit.Refresh(true);
			garrison.AddUnit(unit);
			this.GameEntityRepositoryService.Register(unit);
			if (contender != null)
			{
				contender.NewUndeadUnitGUIDs.Add(unit.GUID);
			}
		}
	}

	private static Unit GetParasite(IGarrison garrison)
	{
		foreach (Unit unit in garrison.Units)
		{
			if (unit.CheckUnitAbility(UnitAbility.ReadonlyParasite, -1))
			{
				return unit;
			}
		}
		return null;
	}

	/// <summary>
	/// An army of the empire locks a target (an army it goes to attack or to join), so that the
	/// target's own missions wait; the lock is released the same way.
	/// </summary>
	private bool LockTargetPreprocessor(OrderLockTarget order)
	{
		if (!order.GameEntityGUID.IsValid || (order.Locked && this.GetArmy(order.GameEntityGUID) == null))
		{
			Diagnostics.LogError("Order preprocessing failed because the locking army is not one of the empire's.");
			return false;
		}
		IGameEntity gameEntity;
		if (this.GameEntityRepositoryService == null || !this.GameEntityRepositoryService.TryGetValue(order.TargetGameEntityGUID, out gameEntity) || !(gameEntity is ILockableTarget))
		{
			Diagnostics.LogError("Order preprocessing failed because the target can't be locked.");
			return false;
		}
		return true;
	}

	private IEnumerator LockTargetProcessor(OrderLockTarget order)
	{
		IGameEntity gameEntity;
		if (this.GameEntityRepositoryService != null && this.GameEntityRepositoryService.TryGetValue(order.TargetGameEntityGUID, out gameEntity) && gameEntity is ILockableTarget)
		{
			((ILockableTarget)gameEntity).Lock(order.GameEntityGUID, order.Locked);
		}
		yield break;
	}

	/// <summary>
	/// An army of the empire leaves the game with its units (the wildlings' armies that have
	/// done their time).
	/// </summary>
	private bool DestroyArmyPreprocessor(OrderDestroyArmy order)
	{
		if (this.GetArmy(order.ArmyGuid) == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the army is not one of the empire's.");
			return false;
		}
		return true;
	}

	private IEnumerator DestroyArmyProcessor(OrderDestroyArmy order)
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
			if (this.GameEntityRepositoryService != null)
			{
				this.GameEntityRepositoryService.Unregister(unit);
			}
			unit.Dispose();
		}
		this.RemoveArmy(army);
	}

	/// <summary>
	/// The army appears on the first of the wanted tiles where it may; the server gives the army
	/// and each of its units a GUID, so that every client builds the same army.
	/// </summary>
	private bool SpawnArmyPreprocessor(OrderSpawnArmy order)
	{
		if (order.UnitDescriptors == null || order.UnitDescriptors.Length == 0)
		{
			Diagnostics.LogError("Order preprocessing failed because the army has no unit.");
			return false;
		}
		order.ValidatedWorldPosition = WorldPosition.Invalid;
		for (int index = 0; order.WantedWorldPositions != null && index < order.WantedWorldPositions.Length; index++)
		{
			if (this.IsSpawnPositionFree(order.WantedWorldPositions[index]))
			{
				order.ValidatedWorldPosition = order.WantedWorldPositions[index];
				break;
			}
		}
		if (!order.ValidatedWorldPosition.IsValid || this.GameEntityRepositoryService == null)
		{
			Diagnostics.LogError("Order preprocessing failed because no wanted position is free.");
			return false;
		}
		order.GameEntityGUID = this.GameEntityRepositoryService.GenerateGUID();
		for (int index = 0; index < order.UnitDescriptors.Length; index++)
		{
			order.UnitDescriptors[index].GameEntityGUID = this.GameEntityRepositoryService.GenerateGUID();
		}
		this.GenerateUnitDesignModels(order.UnitDescriptors, order.OnlyDefaultUnitDesign);
		return true;
	}

	private IEnumerator SpawnArmyProcessor(OrderSpawnArmy order)
	{
		this.SpawnArmy(order.GameEntityGUID, order.UnitDescriptors, order.ValidatedWorldPosition, order.OnlyDefaultUnitDesign, order.ArmyTags, order.UnitsTags, order.Level, order.XP, order.CanMoveOnSpawn);
		yield break;
	}

	/// <summary>
	/// One army of all the designs on each free tile of the order; the server gives the GUIDs
	/// (those of the units follow each other, army by army).
	/// </summary>
	private bool SpawnArmiesPreprocessor(OrderSpawnArmies order)
	{
		if (order.UnitDescriptors.Length == 0 || this.GameEntityRepositoryService == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the armies have no unit.");
			return false;
		}
		List<WorldPosition> worldPositions = new List<WorldPosition>();
		foreach (WorldPosition worldPosition in order.WorldPositions)
		{
			if (this.IsSpawnPositionFree(worldPosition) && !worldPositions.Contains(worldPosition))
			{
				worldPositions.Add(worldPosition);
			}
		}
		if (worldPositions.Count == 0)
		{
			Diagnostics.LogError("Order preprocessing failed because no position is free.");
			return false;
		}
		order.WorldPositions = worldPositions.ToArray();
		GameEntityGUID[] armiesGuids = new GameEntityGUID[worldPositions.Count];
		GameEntityGUID[] unitsGuids = new GameEntityGUID[worldPositions.Count * order.UnitDescriptors.Length];
		for (int index = 0; index < armiesGuids.Length; index++)
		{
			armiesGuids[index] = this.GameEntityRepositoryService.GenerateGUID();
		}
		for (int index = 0; index < unitsGuids.Length; index++)
		{
			unitsGuids[index] = this.GameEntityRepositoryService.GenerateGUID();
		}
		order.ArmiesGUIDs = armiesGuids;
		order.UnitsGUIDs = unitsGuids;
		DepartmentOfDefense.UnitDescriptor[] unitDescriptors = order.UnitDescriptors;
		this.GenerateUnitDesignModels(unitDescriptors, false);
		order.UnitDescriptors = unitDescriptors;
		return true;
	}

	/// <summary>
	/// At most MaxArmiesPerFrame armies are built a frame.
	/// </summary>
	private IEnumerator SpawnArmiesProcessor(OrderSpawnArmies order)
	{
		DepartmentOfDefense.UnitDescriptor[] designs = order.UnitDescriptors;
		GameEntityGUID[] armiesGuids = order.ArmiesGUIDs;
		GameEntityGUID[] unitsGuids = order.UnitsGUIDs;
		for (int armyIndex = 0; armyIndex < armiesGuids.Length && armyIndex < order.WorldPositions.Length; armyIndex++)
		{
			DepartmentOfDefense.UnitDescriptor[] unitDescriptors = new DepartmentOfDefense.UnitDescriptor[designs.Length];
			for (int index = 0; index < designs.Length && armyIndex * designs.Length + index < unitsGuids.Length; index++)
			{
				unitDescriptors[index] = designs[index];
				unitDescriptors[index].GameEntityGUID = unitsGuids[armyIndex * designs.Length + index];
			}
			this.SpawnArmy(armiesGuids[armyIndex], unitDescriptors, order.WorldPositions[armyIndex], false, order.ArmyTags, order.UnitsTags, order.UnitsLevel, 0, true);
			if (order.MaxArmiesPerFrame > 0 && (armyIndex + 1) % order.MaxArmiesPerFrame == 0)
			{
				yield return null;
			}
		}
	}

	/// <summary>
	/// A unit of the empire's design of that name joins a garrison of the empire, when the
	/// garrison has a free slot (or may overflow); the server gives the unit's GUID.
	/// </summary>
	private bool SpawnUnitPreprocessor(OrderSpawnUnit order)
	{
		IGarrison garrison = this.GetSpawnUnitGarrison(order);
		if (garrison == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the garrison is not one of the empire's.");
			return false;
		}
		UnitDesign unitDesign;
		if (!((IUnitDesignDatabase)this).TryGetValue(order.UnitDesignName, out unitDesign, true))
		{
			Diagnostics.LogError("Order preprocessing failed because the empire has no unit design '{0}'.", new object[] { order.UnitDesignName });
			return false;
		}
		if (!order.AllowGarrisonOverflow && garrison.UnitsCount >= garrison.MaximumUnitSlot)
		{
			Diagnostics.LogError("Order preprocessing failed because the garrison is full.");
			return false;
		}
		order.UnitGUID = this.GameEntityRepositoryService.GenerateGUID();
		return true;
	}

	private IEnumerator SpawnUnitProcessor(OrderSpawnUnit order)
	{
		IGarrison garrison = this.GetSpawnUnitGarrison(order);
		Unit unit = (garrison != null && order.UnitGUID.IsValid) ? this.CreateUnitByDesignName(order.UnitGUID, order.UnitDesignName) : null;
		if (unit == null)
		{
			yield break;
		}
		unit.Refresh(true);
		if (order.ExperienceRewardAtCreation)
		{
			unit.UpdateExperienceReward(base.Empire);
		}
		DepartmentOfDefense.RaiseUnitToLevel(unit, order.Level);
		garrison.AddUnit(unit);
		this.GameEntityRepositoryService.Register(unit);
		if (garrison is Cyrotor.Unity.Simulation.SimulationObjectWrapper)
		{
			((Cyrotor.Unity.Simulation.SimulationObjectWrapper)garrison).Refresh(false);
		}
	}

	/// <summary>
	/// The academy stands as the garrison the units leave.
	/// </summary>
	private bool TransferAcademyToNewArmyPreprocessor(OrderTransferAcademyToNewArmy order)
	{
		return this.TransferGarrisonToNewArmyPreprocessor(order);
	}

	private IEnumerator TransferAcademyToNewArmyProcessor(OrderTransferAcademyToNewArmy order)
	{
		return this.TransferGarrisonToNewArmyProcessor(order, WorldOrientation.East);
	}

	/// <summary>
	/// Builds the army (CreateArmy lists it), registers its units and gives them the order's
	/// tags, level and experience; units that may not move on their first turn have no movement
	/// left.
	/// </summary>
	internal void SpawnArmy(GameEntityGUID armyGuid, DepartmentOfDefense.UnitDescriptor[] unitDescriptors, WorldPosition worldPosition, bool onlyDefaultUnitDesign, StaticString[] armyTags, StaticString[] unitsTags, int level, int experience, bool canMoveOnSpawn)
	{
		Army army;
		if (!this.CreateArmy(armyGuid, unitDescriptors, worldPosition, out army, onlyDefaultUnitDesign, false))
		{
			return;
		}
		foreach (StaticString tag in armyTags)
		{
			army.SimulationObject.Tags.AddTag(tag);
		}
		foreach (Unit unit in army.Units)
		{
			if (this.GameEntityRepositoryService != null && !this.GameEntityRepositoryService.Contains(unit.GUID))
			{
				this.GameEntityRepositoryService.Register(unit);
			}
			foreach (StaticString tag in unitsTags)
			{
				unit.SimulationObject.Tags.AddTag(tag);
			}
			DepartmentOfDefense.RaiseUnitToLevel(unit, level);
			if (experience > 0)
			{
				unit.GainXp(experience, true, false);
			}
			if (!canMoveOnSpawn)
			{
				unit.SetPropertyBaseValue(SimulationProperties.MovementRatio, 0f);
			}
		}
		army.Refresh(false);
	}

	/// <summary>
	/// A design that the empire doesn't offer is copied from the database by CreateArmy under the
	/// descriptor's model: the server gives each such design name a new model, the same for every
	/// descriptor of that name.
	/// </summary>
	private void GenerateUnitDesignModels(DepartmentOfDefense.UnitDescriptor[] unitDescriptors, bool onlyDefaultUnitDesign)
	{
		Dictionary<StaticString, uint> models = new Dictionary<StaticString, uint>();
		for (int index = 0; index < unitDescriptors.Length; index++)
		{
			StaticString unitDesignName = unitDescriptors[index].UnitDesignName;
			uint model;
			if (!models.TryGetValue(unitDesignName, out model))
			{
				bool available = false;
				foreach (UnitDesign unitDesign in this.UnitDesignDatabase.GetAvailableUnitDesignsAsEnumerable())
				{
					available |= (!onlyDefaultUnitDesign || unitDesign.ModelRevision == 0u) && unitDesign.Name == unitDesignName;
				}
				if (available || !this.GenerateUnitDesignModelId(unitDesignName, out model))
				{
					model = unitDescriptors[index].UnitDesignModel;
				}
				models.Add(unitDesignName, model);
			}
			unitDescriptors[index].UnitDesignModel = model;
		}
	}

	/// <summary>
	/// The unit gains the experience that brings it to the level.
	/// </summary>
	private static void RaiseUnitToLevel(Unit unit, int level)
	{
		while (unit.Level < level)
		{
			float experience = unit.GetPropertyValue(SimulationProperties.UnitNextLevelExperience) - unit.GetPropertyBaseValue(SimulationProperties.UnitExperience);
			int previousLevel = unit.Level;
			unit.GainXp(System.Math.Max(experience, 1f), true, false);
			if (unit.Level == previousLevel)
			{
				break;
			}
		}
	}

	/// <summary>
	/// A land army may appear on the tile when it holds no army and land units may stop there.
	/// </summary>
	private bool IsSpawnPositionFree(WorldPosition worldPosition)
	{
		if (!DepartmentOfDefense.CheckWhetherTargetPositionIsValidForUseAsArmySpawnLocation(worldPosition, PathfindingMovementCapacity.Ground | PathfindingMovementCapacity.Water))
		{
			return false;
		}
		return this.WorldPositionningService == null || this.WorldPositionningService.GetArmyAtPosition(worldPosition) == null;
	}

	private IGarrison GetSpawnUnitGarrison(OrderSpawnUnit order)
	{
		IGameEntity gameEntity;
		if (this.GameEntityRepositoryService == null || !this.GameEntityRepositoryService.TryGetValue(order.DestinationGarrisonGUID, out gameEntity))
		{
			return null;
		}
		IGarrison garrison = gameEntity as IGarrison;
		return (garrison != null && garrison.Empire == base.Empire) ? garrison : null;
	}
}
