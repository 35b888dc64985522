using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// The department of diplomacy: the empire's diplomatic relations with the other empires (one a
/// major empire, indexed by its empire index), their states and abilities, which decide whom the
/// empire's armies may attack, besiege or pass by, and the diplomatic terms it may propose.
/// </summary>
public partial class DepartmentOfForeignAffairs : Agency, IXmlSerializable, IForeignAffairsManagment
{
	/// <summary>
	/// The empire property that lowers the diplomatic costs paid to the empire of that index.
	/// </summary>
	public static readonly StaticString[] DiplomaticCostReductionFromEmpirePropertyNames = DepartmentOfForeignAffairs.CreateCostReductionPropertyNames(32);

	/// <summary>
	/// The faction trait that shows the orbs of the map to the empire.
	/// </summary>
	public static readonly StaticString FactionTraitOrbHunter = new StaticString("FactionTraitOrbHunter");

	private readonly List<DiplomaticRelation> diplomaticRelations = new List<DiplomaticRelation>();

	public DepartmentOfForeignAffairs(global::Empire empire) : base(empire)
	{
	}

	public event EventHandler<DiplomaticRelationStateChangeEventArgs> DiplomaticRelationStateChange;

	/// <summary>
	/// Whether the empire sees the orbs of the map (its orb hunter trait).
	/// </summary>
	public bool CanSeeOrbWithOrbHunterTrait
	{
		get
		{
			return base.Empire.SimulationObject.Tags.Contains(DepartmentOfForeignAffairs.FactionTraitOrbHunter);
		}
	}

	public ReadOnlyCollection<DiplomaticRelation> DiplomaticRelations
	{
		get
		{
			return this.diplomaticRelations.AsReadOnly();
		}
	}

	/// <summary>
	/// Whether the other army's empire may attack the army.
	/// </summary>
	public static bool CanAttackMe(Army army, Army otherArmy)
	{
		if (army == null || otherArmy == null || otherArmy.Empire == null)
		{
			return false;
		}
		if (otherArmy.IsPrivateers)
		{
			return otherArmy.Empire != army.Empire;
		}
		DepartmentOfForeignAffairs departmentOfForeignAffairs = otherArmy.Empire.GetAgency<DepartmentOfForeignAffairs>();
		return departmentOfForeignAffairs == null ? otherArmy.Empire != army.Empire : departmentOfForeignAffairs.CanAttack(army);
	}

	/// <summary>
	/// Whether the term may be applied between the empires: both exist and differ, the providing
	/// empire has a relation with the receiving one, and the term's prerequisites (those of the
	/// flags, when given) hold for the providing empire.
	/// </summary>
	public static bool CheckDiplomaticTermPrerequisites(DiplomaticTermDefinition diplomaticTermDefinition, IDiplomaticContract diplomaticContract, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, params string[] flags)
	{
		if (diplomaticTermDefinition == null || empireWhichProvides == null || empireWhichReceives == null || empireWhichProvides == empireWhichReceives)
		{
			return false;
		}
		DepartmentOfForeignAffairs departmentOfForeignAffairs = empireWhichProvides.GetAgency<DepartmentOfForeignAffairs>();
		if (departmentOfForeignAffairs == null || departmentOfForeignAffairs.GetDiplomaticRelation(empireWhichReceives) == null)
		{
			return false;
		}
		return DepartmentOfTheTreasury.CheckConstructiblePrerequisites(empireWhichProvides, diplomaticTermDefinition, flags);
	}

	/// <summary>
	/// Whether the element's prerequisites (those of the flags) hold for the empire.
	/// </summary>
	public static bool CheckConstructibleEmpirePrerequisite(Empire empire, DepartmentOfForeignAffairs.ConstructibleElement constructibleElement, params string[] positiveFlags)
	{
		return DepartmentOfTheTreasury.CheckConstructiblePrerequisites(empire, constructibleElement, positiveFlags);
	}

	/// <summary>
	/// The empire points the empire pays for the term: its costs in empire points, as the empire
	/// sees them.
	/// </summary>
	public static float GetEmpirePointCost(DiplomaticTerm diplomaticTerm, Empire empire)
	{
		if (diplomaticTerm == null || diplomaticTerm.Definition == null || diplomaticTerm.Definition.DiplomaticCosts == null)
		{
			return 0f;
		}
		float cost = 0f;
		for (int index = 0; index < diplomaticTerm.Definition.DiplomaticCosts.Length; index++)
		{
			IDiplomaticCost diplomaticCost = diplomaticTerm.Definition.DiplomaticCosts[index];
			if (diplomaticCost != null && diplomaticCost.ResourceName == DepartmentOfTheTreasury.Resources.EmpirePoint)
			{
				cost += diplomaticCost.GetValueFor(empire, diplomaticTerm);
			}
		}
		return cost;
	}

	/// <summary>
	/// The empire points the empire pays for the terms of the contract.
	/// </summary>
	public static float GetEmpirePointCost(IDiplomaticContract diplomaticContract, Empire empire)
	{
		if (diplomaticContract == null || diplomaticContract.Terms == null)
		{
			return 0f;
		}
		float cost = 0f;
		for (int index = 0; index < diplomaticContract.Terms.Count; index++)
		{
			cost += DepartmentOfForeignAffairs.GetEmpirePointCost(diplomaticContract.Terms[index], empire);
		}
		return cost;
	}

	/// <summary>
	/// Whether the empire's armies may attack the target: a city where its relation with the owner
	/// allows attacking cities, anything else where it allows attacking armies. Targets of empires
	/// with no relation (minor empires, ...) may always be attacked, the empire's own never.
	/// </summary>
	public bool CanAttack(IGameEntity target)
	{
		Empire targetEmpire = DepartmentOfForeignAffairs.GetEmpireOf(target);
		if (targetEmpire == null)
		{
			return target != null;
		}
		if (targetEmpire == base.Empire)
		{
			return false;
		}
		DiplomaticRelation diplomaticRelation = this.GetDiplomaticRelation(targetEmpire);
		if (diplomaticRelation == null)
		{
			return true;
		}
		if (target is City)
		{
			return diplomaticRelation.HasActiveAbility(DiplomaticAbilityDefinition.AttackCities);
		}
		return diplomaticRelation.HasActiveAbility(DiplomaticAbilityDefinition.AttackArmies) || diplomaticRelation.HasActiveAbility(DiplomaticAbilityDefinition.ColdWarAttackArmies);
	}

	public bool CanAttack(IGarrisonWithPosition target)
	{
		return this.CanAttack(target as IGameEntity);
	}

	public bool CanAttack(IGameEntityWithWorldPosition target)
	{
		return this.CanAttack(target as IGameEntity);
	}

	/// <summary>
	/// Whether the army may besiege the city: not its own, and its relation with the owner allows
	/// besieging cities (privateers besiege anyone).
	/// </summary>
	public bool CanBesiegeCity(Army army, City city, bool ignoreInfluenceCost, bool deferredTest)
	{
		if (army == null || city == null || city.Empire == null || city.Empire == army.Empire)
		{
			return false;
		}
		if (army.IsPrivateers)
		{
			return true;
		}
		DiplomaticRelation diplomaticRelation = this.GetDiplomaticRelation(city.Empire);
		return diplomaticRelation == null || diplomaticRelation.HasActiveAbility(DiplomaticAbilityDefinition.SiegeCities);
	}

	/// <summary>
	/// Whether the empire's relation with the city's owner allows besieging its cities.
	/// </summary>
	public bool CanBesiegeCity(City city)
	{
		if (city == null || city.Empire == null || city.Empire == base.Empire)
		{
			return false;
		}
		DiplomaticRelation diplomaticRelation = this.GetDiplomaticRelation(city.Empire);
		return diplomaticRelation == null || diplomaticRelation.HasActiveAbility(DiplomaticAbilityDefinition.SiegeCities);
	}

	/// <summary>
	/// Whether the empire's armies may stop on the position: a tile in a region whose owner closed
	/// its borders to the empire is forbidden (privateers and camouflaged armies go everywhere).
	/// </summary>
	public bool CanMoveOn(WorldPosition worldPosition, bool isPrivateers, bool isCamouflaged)
	{
		if (isPrivateers || isCamouflaged)
		{
			return true;
		}
		IWorldPositionningService worldPositionningService = DepartmentOfForeignAffairs.GetGameService<IWorldPositionningService>();
		Region region = (worldPositionningService == null) ? null : worldPositionningService.GetRegion(worldPosition);
		if (region == null || region.City == null || region.City.Empire == null || region.City.Empire == base.Empire)
		{
			return true;
		}
		DepartmentOfForeignAffairs ownerForeignAffairs = region.City.Empire.GetAgency<DepartmentOfForeignAffairs>();
		DiplomaticRelation ownerRelation = (ownerForeignAffairs == null) ? null : ownerForeignAffairs.GetDiplomaticRelation(base.Empire as Empire);
		return ownerRelation == null || !ownerRelation.HasActiveAbility(DiplomaticAbilityDefinition.CloseBorders);
	}

	/// <summary>
	/// The empire's relation with the other empire (created when the other empire is met the first
	/// time); null for itself and for empires that are not major ones.
	/// </summary>
	public DiplomaticRelation GetDiplomaticRelation(Empire empire)
	{
		if (empire == null || empire == base.Empire || !(empire is MajorEmpire))
		{
			return null;
		}
		while (this.diplomaticRelations.Count <= empire.Index)
		{
			this.diplomaticRelations.Add(null);
		}
		if (this.diplomaticRelations[empire.Index] == null)
		{
			DiplomaticRelation diplomaticRelation = new DiplomaticRelation(base.Empire.Index, empire.Index);
			DiplomaticRelationState unknown = DepartmentOfForeignAffairs.GetDiplomaticRelationState(DiplomaticRelationState.Names.Unknown);
			if (unknown != null)
			{
				diplomaticRelation.SetDiplomaticRelationState(unknown);
			}
			this.diplomaticRelations[empire.Index] = diplomaticRelation;
		}
		return this.diplomaticRelations[empire.Index];
	}

	/// <summary>
	/// The empire's relation with the empire of that index (null if the game has no such empire).
	/// </summary>
	public DiplomaticRelation GetDiplomaticRelation(int empireIndex)
	{
		IGameService gameService = Services.GetService<IGameService>();
		Game game = (gameService == null) ? null : (gameService.Game as Game);
		if (game == null || game.Empires == null || empireIndex < 0 || empireIndex >= game.Empires.Length)
		{
			return null;
		}
		return this.GetDiplomaticRelation(game.Empires[empireIndex]);
	}

	public bool IsAtWarWith(Empire empire)
	{
		return this.IsInState(empire, DiplomaticRelationState.Names.War);
	}

	/// <summary>
	/// Whether the empire has been black-spotted by the empire of that index (its relation with it
	/// carries the black spot victim ability).
	/// </summary>
	public bool IsBlackSpottedBy(int empireIndex)
	{
		if (empireIndex < 0 || empireIndex >= this.diplomaticRelations.Count || this.diplomaticRelations[empireIndex] == null)
		{
			return false;
		}
		return this.diplomaticRelations[empireIndex].HasActiveAbility(DiplomaticAbilityDefinition.BlackSpotVictim);
	}

	/// <summary>
	/// An enemy is an empire the empire is at war with.
	/// </summary>
	public bool IsEnnemy(Empire empire)
	{
		return this.IsAtWarWith(empire);
	}

	/// <summary>
	/// A friend is an empire the empire is at peace or allied with.
	/// </summary>
	public bool IsFriend(Empire empire)
	{
		return this.IsInState(empire, DiplomaticRelationState.Names.Peace) || this.IsInState(empire, DiplomaticRelationState.Names.Alliance);
	}

	public bool IsInWarWithSomeone()
	{
		return this.diplomaticRelations.Any((DiplomaticRelation relation) => relation != null && relation.State != null && relation.State.Name == DiplomaticRelationState.Names.War);
	}

	public void AddDiplomaticRelationAbility(Empire empireWithWhichTheAbilityChange, StaticString diplomaticAbilityReference)
	{
		DiplomaticRelation diplomaticRelation = this.GetDiplomaticRelation(empireWithWhichTheAbilityChange);
		DiplomaticAbilityDefinition diplomaticAbilityDefinition = DepartmentOfForeignAffairs.GetDatabaseValue<DiplomaticAbilityDefinition>(diplomaticAbilityReference);
		if (diplomaticRelation == null || diplomaticAbilityDefinition == null || diplomaticRelation.HasAbility(diplomaticAbilityReference))
		{
			return;
		}
		diplomaticRelation.AddDiplomaticAbility(diplomaticAbilityDefinition);
	}

	public void AddDiplomaticRelationScoreModifier(Empire empireWithWhichTheAbilityChange, StaticString diplomaticRelationScoreModifierReference)
	{
		DiplomaticRelation diplomaticRelation = this.GetDiplomaticRelation(empireWithWhichTheAbilityChange);
		DiplomaticRelationScoreModifierDefinition definition = DepartmentOfForeignAffairs.GetDatabaseValue<DiplomaticRelationScoreModifierDefinition>(diplomaticRelationScoreModifierReference);
		if (diplomaticRelation == null || definition == null)
		{
			return;
		}
		diplomaticRelation.AddScoreModifier(definition, 1f);
	}

	public void ApplyDiplomaticRelationAbilityChange(Empire empireWithWhichTheAbilityChange, DiplomaticAbilityChange diplomaticAbilityChange)
	{
		if (diplomaticAbilityChange == null)
		{
			return;
		}
		if (diplomaticAbilityChange.Operation == DiplomaticAbilityChange.AbilityOperation.Add)
		{
			this.AddDiplomaticRelationAbility(empireWithWhichTheAbilityChange, diplomaticAbilityChange.DiplomaticAbilityReference);
		}
		else
		{
			this.RemoveDiplomaticRelationAbility(empireWithWhichTheAbilityChange, diplomaticAbilityChange.DiplomaticAbilityReference);
		}
	}

	public void RemoveDiplomaticRelationAbility(Empire empireWithWhichTheAbilityChange, StaticString diplomaticAbilityReference)
	{
		DiplomaticRelation diplomaticRelation = this.GetDiplomaticRelation(empireWithWhichTheAbilityChange);
		DiplomaticAbilityDefinition diplomaticAbilityDefinition = DepartmentOfForeignAffairs.GetDatabaseValue<DiplomaticAbilityDefinition>(diplomaticAbilityReference);
		if (diplomaticRelation == null || diplomaticAbilityDefinition == null)
		{
			return;
		}
		diplomaticRelation.RemoveDiplomaticAbility(diplomaticAbilityDefinition);
	}

	/// <summary>
	/// Puts the relation with the other empire in the state: the abilities the state changes are
	/// applied, and the listeners told (with notify).
	/// </summary>
	public void SetDiplomaticRelationState(Empire empireWithWhichTheStatusChange, StaticString diplomaticRelationStateName, bool notify = true)
	{
		DiplomaticRelation diplomaticRelation = this.GetDiplomaticRelation(empireWithWhichTheStatusChange);
		DiplomaticRelationState diplomaticRelationState = DepartmentOfForeignAffairs.GetDiplomaticRelationState(diplomaticRelationStateName);
		if (diplomaticRelation == null || diplomaticRelationState == null)
		{
			Diagnostics.LogWarning("Cannot set the diplomatic relation state '{0}' between the empires {1} and {2}.", new object[]
			{
				diplomaticRelationStateName,
				base.Empire.Index,
				(empireWithWhichTheStatusChange == null) ? -1 : empireWithWhichTheStatusChange.Index
			});
			return;
		}
		DiplomaticRelationState previousState = diplomaticRelation.State;
		if (previousState == diplomaticRelationState)
		{
			return;
		}
		diplomaticRelation.SetDiplomaticRelationState(diplomaticRelationState);
		if (diplomaticRelationState.DiplomaticAbilityChanges != null)
		{
			for (int index = 0; index < diplomaticRelationState.DiplomaticAbilityChanges.Length; index++)
			{
				this.ApplyDiplomaticRelationAbilityChange(empireWithWhichTheStatusChange, diplomaticRelationState.DiplomaticAbilityChanges[index]);
			}
		}
		if (notify && this.DiplomaticRelationStateChange != null)
		{
			this.DiplomaticRelationStateChange(this, new DiplomaticRelationStateChangeEventArgs(base.Empire as global::Empire, empireWithWhichTheStatusChange, diplomaticRelationState, previousState));
		}
	}

	protected override IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();
		base.Empire.RegisterPass("GameClientState_Turn_End", "UpdateDiplomaticRelations", new Cyrotor.Unity.Game.Empire.PassDelegate(this.GameClientState_Turn_End_UpdateDiplomaticRelations));
	}

	protected override void OnRelease()
	{
		base.OnRelease();
		this.diplomaticRelations.Clear();
	}

	private static StaticString[] CreateCostReductionPropertyNames(int count)
	{
		StaticString[] names = new StaticString[count];
		for (int index = 0; index < count; index++)
		{
			names[index] = new StaticString("DiplomaticCostReductionFromEmpire" + index);
		}
		return names;
	}

	private static T GetDatabaseValue<T>(StaticString name) where T : class, IDatatableElement
	{
		IDatabase<T> database = Databases.GetDatabase<T>(false);
		T value;
		if (database == null || StaticString.IsNullOrEmpty(name) || !database.TryGetValue(name, out value))
		{
			return null;
		}
		return value;
	}

	private static DiplomaticRelationState GetDiplomaticRelationState(StaticString name)
	{
		return DepartmentOfForeignAffairs.GetDatabaseValue<DiplomaticRelationState>(name);
	}

	private static Empire GetEmpireOf(IGameEntity target)
	{
		if (target is IGarrison)
		{
			return ((IGarrison)target).Empire;
		}
		if (target is District)
		{
			return ((District)target).Empire;
		}
		if (target is PointOfInterest)
		{
			return ((PointOfInterest)target).Empire;
		}
		return null;
	}

	private static T GetGameService<T>() where T : class, IService
	{
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService == null || gameService.Game == null)
		{
			return null;
		}
		return gameService.Game.Services.GetService<T>();
	}

	private bool IsInState(Empire empire, StaticString stateName)
	{
		DiplomaticRelation diplomaticRelation = this.GetDiplomaticRelation(empire);
		return diplomaticRelation != null && diplomaticRelation.State != null && diplomaticRelation.State.Name == stateName;
	}

	/// <summary>
	/// At the end of each turn, each relation counts its turn (its score and timed abilities).
	/// </summary>
	private IEnumerator GameClientState_Turn_End_UpdateDiplomaticRelations(string context, string name)
	{
		for (int index = 0; index < this.diplomaticRelations.Count; index++)
		{
			if (this.diplomaticRelations[index] != null)
			{
				this.diplomaticRelations[index].EndTurnUpdate();
			}
		}
		yield break;
	}

	/// <summary>
	/// What the department builds: the diplomatic terms.
	/// </summary>
	[System.Xml.Serialization.XmlType("DiplomaticTermConstructibleElement")]
	public abstract class ConstructibleElement : DepartmentOfIndustry.ConstructibleElement
	{
	}
}
