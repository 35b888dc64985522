using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// The department of the empire's heroes and of its vault: the heroes it has (assigned to a
/// garrison, locked after an injury, or captured), their skills, and the items kept in the vault
/// (boosters...).
/// </summary>
public partial class DepartmentOfEducation : Agency, IXmlSerializable
{
	private readonly List<VaultItem> vaultItems = new List<VaultItem>();

	private readonly List<Unit> heroes = new List<Unit>();

	/// <summary>
	/// The heroes of other empires this empire holds captive, each with the index of the empire it
	/// belongs to.
	/// </summary>
	private readonly List<Prisoner> prisoners = new List<Prisoner>();

	public DepartmentOfEducation(global::Empire empire) : base(empire)
	{
	}

	public event CollectionChangeEventHandler VaultItemsCollectionChange;

	public event CollectionChangeEventHandler HeroCollectionChange;

	/// <summary>
	/// The number of items in the vault.
	/// </summary>
	public int VaultCount
	{
		get
		{
			return this.vaultItems.Count;
		}
	}

	/// <summary>
	/// The heroes of other empires this empire holds captive.
	/// </summary>
	public List<Prisoner> Prisoners
	{
		get
		{
			return this.prisoners;
		}
	}

	/// <summary>
	/// The item of the vault at that index.
	/// </summary>
	public VaultItem this[int index]
	{
		get
		{
			return this.vaultItems[index];
		}
	}

	/// <summary>
	/// The empire's heroes, captive or free.
	/// </summary>
	public ReadOnlyCollection<Unit> Heroes
	{
		get
		{
			return this.heroes.AsReadOnly();
		}
	}

	/// <summary>
	/// A hero is locked while it heals from an injury (its injured value counts the turns).
	/// </summary>
	public static bool IsLocked(Unit hero)
	{
		return DepartmentOfEducation.LockedRemainingTurns(hero) > 0;
	}

	public static int LockedRemainingTurns(Unit hero)
	{
		if (hero == null)
		{
			return 0;
		}
		return Math.Max(0, (int)Math.Ceiling((double)hero.GetPropertyValue(SimulationProperties.CurrentInjuredValue)));
	}

	/// <summary>
	/// Whether an empire of the game holds the hero captive.
	/// </summary>
	public static bool IsCaptured(Unit hero)
	{
		if (hero == null)
		{
			return false;
		}
		foreach (DepartmentOfEducation agency in DepartmentOfEducation.GetAgencies())
		{
			if (agency.prisoners.Exists((Prisoner match) => match.UnitGuid == hero.GUID))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A hero may be given a garrison when it is neither locked nor captive.
	/// </summary>
	public static bool CanAssignHero(Unit hero)
	{
		return hero != null && !DepartmentOfEducation.IsLocked(hero) && !DepartmentOfEducation.IsCaptured(hero);
	}

	/// <summary>
	/// A hero may go to the garrison (none: be taken out of its own) when it may be assigned, the
	/// garrison is not its own already, and neither garrison is under siege.
	/// </summary>
	public static bool CanAssignHeroTo(Unit hero, IGarrison garrison)
	{
		if (!DepartmentOfEducation.CanAssignHero(hero))
		{
			return false;
		}
		if (garrison != null && hero.Garrison != null && hero.Garrison.GUID == garrison.GUID)
		{
			return false;
		}
		return !DepartmentOfEducation.CheckGarrisonAgainstSiege(hero, hero.Garrison) && !DepartmentOfEducation.CheckGarrisonAgainstSiege(hero, garrison);
	}

	/// <summary>
	/// Whether the garrison (a city) is under siege, which holds its hero in.
	/// </summary>
	public static bool CheckGarrisonAgainstSiege(Unit hero, IGarrison garrison)
	{
		City city = garrison as City;
		return city != null && city.BesiegingEmpire != null;
	}

	/// <summary>
	/// The skills the unit's skill tree holds: those of the database whose Discard prerequisites
	/// hold on the unit (its class, its faction...).
	/// </summary>
	public static UnitSkill[] GetAvailableUnitSkills(Unit unit)
	{
		IDatabase<UnitSkill> database = Databases.GetDatabase<UnitSkill>(false);
		if (unit == null || database == null)
		{
			return new UnitSkill[0];
		}
		return database.Where((UnitSkill unitSkill) => DepartmentOfTheTreasury.CheckConstructiblePrerequisites(unit, unitSkill, new string[]
		{
			ConstructionFlags.Discard
		})).ToArray();
	}

	/// <summary>
	/// Whether the unit may take the skill (or a level more of it): a skill it has is unlockable;
	/// another one needs, of each group of its skill prerequisites, one skill the unit has, and its
	/// own prerequisites to hold on the unit.
	/// </summary>
	public static bool IsUnitSkillUnlockable(Unit unit, StaticString unitSkillName)
	{
		if (unit == null || StaticString.IsNullOrEmpty(unitSkillName))
		{
			return false;
		}
		if (unit.IsSkillUnlocked(unitSkillName))
		{
			return true;
		}
		IDatabase<UnitSkill> database = Databases.GetDatabase<UnitSkill>(false);
		UnitSkill unitSkill;
		if (database == null || !database.TryGetValue(unitSkillName, out unitSkill))
		{
			return false;
		}
		if (unitSkill.UnitSkillPrerequisites != null)
		{
			for (int index = 0; index < unitSkill.UnitSkillPrerequisites.Count; index++)
			{
				StaticString[] alternatives = unitSkill.UnitSkillPrerequisites[index];
				if (alternatives != null && alternatives.Length > 0 && !alternatives.Any((StaticString alternative) => unit.IsSkillUnlocked(alternative)))
				{
					return false;
				}
			}
		}
		return DepartmentOfTheTreasury.CheckConstructiblePrerequisites(unit, unitSkill, new string[]
		{
			ConstructionFlags.Prerequisite
		});
	}

	/// <summary>
	/// What the captor pays a turn to hold the hero: the hero's upkeep; zero when it holds it not.
	/// </summary>
	public static float GetPrisonerUpkeep(global::Empire captor, GameEntityGUID heroGuid)
	{
		if (captor == null)
		{
			return 0f;
		}
		DepartmentOfEducation agency = captor.GetAgency<DepartmentOfEducation>();
		if (agency == null || !agency.prisoners.Exists((Prisoner match) => match.UnitGuid == heroGuid))
		{
			return 0f;
		}
		Unit hero = DepartmentOfEducation.FindHero(heroGuid);
		return (hero != null) ? hero.GetPropertyValue(SimulationProperties.HeroUpkeep) : 0f;
	}

	/// <summary>
	/// The captor lets the hero go (to the other empire when it is not the hero's own, as in an
	/// exchange of prisoners).
	/// </summary>
	public static bool ReleaseCapturedHero(GameEntityGUID heroGuid, global::Empire captor, global::Empire receiver, bool notify)
	{
		if (captor == null)
		{
			return false;
		}
		DepartmentOfEducation captorAgency = captor.GetAgency<DepartmentOfEducation>();
		if (captorAgency == null || captorAgency.prisoners.RemoveAll((Prisoner match) => match.UnitGuid == heroGuid) == 0)
		{
			return false;
		}
		Unit hero = DepartmentOfEducation.FindHero(heroGuid);
		if (hero != null && receiver != null)
		{
			DepartmentOfEducation receiverAgency = receiver.GetAgency<DepartmentOfEducation>();
			if (receiverAgency != null && !receiverAgency.heroes.Contains(hero))
			{
				foreach (DepartmentOfEducation agency in DepartmentOfEducation.GetAgencies())
				{
					agency.RemoveHero(hero);
				}
				receiverAgency.AddHero(hero);
			}
		}
		return true;
	}

	/// <summary>
	/// Makes a hero of the profile and counts it among the empire's heroes.
	/// </summary>
	public Unit CreateHero(GameEntityGUID guid, UnitDesign unitProfile)
	{
		Unit hero = DepartmentOfDefense.CreateUnitByDesign(guid, unitProfile);
		if (hero != null)
		{
			hero.Refresh(true);
			this.AddHero(hero);
		}
		return hero;
	}

	/// <summary>
	/// Counts a hero that already exists (a traded one) among the empire's heroes.
	/// </summary>
	public void CreateHero(Unit hero)
	{
		if (hero == null)
		{
			throw new ArgumentNullException("hero");
		}
		this.AddHero(hero);
	}

	/// <summary>
	/// Takes the hero off the empire's heroes, without anything else (no garrison, no notice).
	/// </summary>
	public void InternalRemoveHero(Unit hero)
	{
		this.RemoveHero(hero);
	}

	/// <summary>
	/// The turns the hero (a prisoner of this empire, or one of its own held by another) has to
	/// wait before it is free: a captive hero is locked while it heals, and is released then.
	/// </summary>
	public float GetNumberOfTurnBeforeRelease(GameEntityGUID heroGuid)
	{
		return DepartmentOfEducation.LockedRemainingTurns(DepartmentOfEducation.FindHero(heroGuid));
	}

	/// <summary>
	/// The empire that holds the hero captive; none when it is free.
	/// </summary>
	public global::Empire GetJailerEmpire(GameEntityGUID heroGuid)
	{
		foreach (DepartmentOfEducation agency in DepartmentOfEducation.GetAgencies())
		{
			if (agency.prisoners.Exists((Prisoner match) => match.UnitGuid == heroGuid))
			{
				return agency.Empire as global::Empire;
			}
		}
		return null;
	}

	/// <summary>
	/// The garrisons the empire's heroes are in (each once), in the order of the heroes.
	/// </summary>
	public IEnumerable<IGarrison> GetGarrisons()
	{
		List<IGarrison> garrisons = new List<IGarrison>();
		for (int index = 0; index < this.heroes.Count; index++)
		{
			IGarrison garrison = this.heroes[index].Garrison;
			if (garrison != null && !garrisons.Contains(garrison))
			{
				garrisons.Add(garrison);
			}
		}
		return garrisons;
	}

	/// <summary>
	/// Takes the hero out of the garrison it leads.
	/// </summary>
	public void UnassignHero(Unit hero)
	{
		if (hero == null || hero.Garrison == null)
		{
			return;
		}
		Garrison garrison = hero.Garrison;
		if (garrison.Hero == hero)
		{
			garrison.SetHero(null);
		}
		else
		{
			garrison.RemoveUnit(hero);
			hero.Garrison = null;
		}
	}

	/// <summary>
	/// Injures the hero: it leaves its garrison (unless asked not to) and is locked for its
	/// maximum injured value in turns.
	/// </summary>
	public void InjureHero(Unit hero, bool unassign)
	{
		if (hero == null)
		{
			throw new ArgumentNullException("hero");
		}
		if (unassign)
		{
			this.UnassignHero(hero);
		}
		hero.SetPropertyBaseValue(SimulationProperties.CurrentInjuredValue, hero.GetPropertyValue(SimulationProperties.MaximumInjuredValue));
		hero.Refresh(false);
	}

	/// <summary>
	/// Holds the hero of the other empire captive.
	/// </summary>
	public void CaptureHero(Unit hero, int ownerEmpireIndex)
	{
		if (hero == null)
		{
			throw new ArgumentNullException("hero");
		}
		this.UnassignHero(hero);
		this.prisoners.RemoveAll((Prisoner match) => match.UnitGuid == hero.GUID);
		this.prisoners.Add(new Prisoner(hero.GUID, ownerEmpireIndex, false, hero.SimulationObject));
		this.InjureHero(hero, false);
	}

	/// <summary>
	/// Counts the turn of healing down for each hero, and lets go of the prisoners whose time is
	/// over (back to the empire they belong to).
	/// </summary>
	public void UpdateHeroesLock()
	{
		foreach (Unit hero in this.heroes)
		{
			float injured = hero.GetPropertyValue(SimulationProperties.CurrentInjuredValue);
			if (injured > 0f)
			{
				hero.SetPropertyBaseValue(SimulationProperties.CurrentInjuredValue, Math.Max(0f, injured - 1f));
				hero.Refresh(false);
			}
		}
		List<Prisoner> released = this.prisoners.FindAll((Prisoner match) => this.GetNumberOfTurnBeforeRelease(match.UnitGuid) <= 0f);
		foreach (Prisoner prisoner in released)
		{
			global::Empire owner = null;
			foreach (DepartmentOfEducation agency in DepartmentOfEducation.GetAgencies())
			{
				if (agency.Empire.Index == prisoner.OwnerEmpireIndex)
				{
					owner = agency.Empire as global::Empire;
				}
			}
			DepartmentOfEducation.ReleaseCapturedHero(prisoner.UnitGuid, base.Empire as global::Empire, owner, true);
		}
	}

	/// <summary>
	/// Puts the item in the vault (once) and tells it.
	/// </summary>
	public void AddVaultItem(VaultItem vaultItem)
	{
		if (vaultItem == null)
		{
			throw new ArgumentNullException("vaultItem");
		}
		if (this.vaultItems.Exists((VaultItem match) => match.GUID == vaultItem.GUID))
		{
			return;
		}
		this.vaultItems.Add(vaultItem);
		this.OnVaultItemsCollectionChange(CollectionChangeAction.Add, vaultItem);
	}

	/// <summary>
	/// The item of the vault with that GUID; none when the vault has no such item.
	/// </summary>
	public VaultItem FirstOrDefault(GameEntityGUID guid)
	{
		return this.vaultItems.Find((VaultItem match) => match.GUID == guid);
	}

	/// <summary>
	/// Gives the item of the vault to the other empire: it leaves this vault for the other's.
	/// </summary>
	public void SwapVaultItemOwner(GameEntityGUID guid, global::Empire receiver)
	{
		if (receiver == null)
		{
			throw new ArgumentNullException("receiver");
		}
		VaultItem vaultItem = this.FirstOrDefault(guid);
		if (vaultItem == null)
		{
			return;
		}
		this.vaultItems.Remove(vaultItem);
		this.OnVaultItemsCollectionChange(CollectionChangeAction.Remove, vaultItem);
		receiver.GetAgency<DepartmentOfEducation>().AddVaultItem(vaultItem);
	}

	/// <summary>
	/// The items of the vault that are of that kind (boosters...), in the order they came in.
	/// </summary>
	public List<VaultItem> GetVaultItems<T>() where T : ConstructibleElement
	{
		return this.vaultItems.Where((VaultItem vaultItem) => vaultItem.Constructible is T).ToList();
	}

	protected override IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();
		base.Empire.RegisterPass("GameClientState_Turn_End", "UpdateHeroesLock", new Cyrotor.Unity.Game.Empire.PassDelegate(this.GameClientState_Turn_End_UpdateHeroesLock));
	}

	protected override void OnRelease()
	{
		base.OnRelease();
		this.vaultItems.Clear();
		this.heroes.Clear();
		this.prisoners.Clear();
	}

	private static IEnumerable<DepartmentOfEducation> GetAgencies()
	{
		IGameService gameService = Services.GetService<IGameService>();
		global::Game game = (gameService != null) ? (gameService.Game as global::Game) : null;
		if (game == null || game.Empires == null)
		{
			yield break;
		}
		foreach (global::Empire empire in game.Empires)
		{
			DepartmentOfEducation agency = (empire != null) ? empire.GetAgency<DepartmentOfEducation>() : null;
			if (agency != null)
			{
				yield return agency;
			}
		}
	}

	private static Unit FindHero(GameEntityGUID heroGuid)
	{
		foreach (DepartmentOfEducation agency in DepartmentOfEducation.GetAgencies())
		{
			Unit hero = agency.heroes.Find((Unit match) => match.GUID == heroGuid);
			if (hero != null)
			{
				return hero;
			}
		}
		return null;
	}

	private void AddHero(Unit hero)
	{
		if (this.heroes.Contains(hero))
		{
			return;
		}
		this.heroes.Add(hero);
		if (this.HeroCollectionChange != null)
		{
			this.HeroCollectionChange(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, hero));
		}
	}

	private void RemoveHero(Unit hero)
	{
		if (!this.heroes.Remove(hero))
		{
			return;
		}
		if (this.HeroCollectionChange != null)
		{
			this.HeroCollectionChange(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, hero));
		}
	}

	private IEnumerator GameClientState_Turn_End_UpdateHeroesLock(string context, string name)
	{
		this.UpdateHeroesLock();
		yield break;
	}

	private void OnVaultItemsCollectionChange(CollectionChangeAction action, VaultItem vaultItem)
	{
		if (this.VaultItemsCollectionChange != null)
		{
			this.VaultItemsCollectionChange(this, new CollectionChangeEventArgs(action, vaultItem));
		}
	}
}
