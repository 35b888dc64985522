using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// The department of the empire's plans and boosters: the empire plans chosen for each era, the
/// boosters active on the empire, its cities and heroes, and the bids for the winter immunity.
/// A booster is added active on its target and counted down at the end of each turn; it is
/// removed when its time has run.
/// </summary>
public partial class DepartmentOfPlanificationAndDevelopment : Agency, IXmlSerializable
{
	public static readonly StaticString ClassEmpirePlan = new StaticString("ClassEmpirePlan");

	/// <summary>
	/// The empire's property that lengthens its boosters, in turns.
	/// </summary>
	public static readonly StaticString BoosterDurationBonus = new StaticString("BoosterDurationBonus");

	/// <summary>
	/// The registry entry of the turns between two choices of empire plans.
	/// </summary>
	public static readonly string EmpirePlanPeriodRegistryPath = "Gameplay/Agencies/DepartmentOfPlanificationAndDevelopment/EmpirePlanPeriod";

	private readonly List<Booster> boosters = new List<Booster>();

	public DepartmentOfPlanificationAndDevelopment(global::Empire empire) : base(empire)
	{
		this.LocalWinterImmunityWinnerIndex = -1;
	}

	public event EventHandler<BoosterCollectionChangeEventArgs> BoosterCollectionChange;

	/// <summary>
	/// Raised when a booster starts working on its target.
	/// </summary>
	public event EventHandler<BoosterCollectionChangeEventArgs> BoosterActivated;

	/// <summary>
	/// Raised when an empire plan is unlocked for the empire (its definition in the arguments), so
	/// that what estimates the empire's plans starts over.
	/// </summary>
	public event EventHandler<ConstructibleElementEventArgs> EmpirePlanUnlocked;

	/// <summary>
	/// Raised when a trade route of the empire's cities is made, changed or cut (the route in the
	/// arguments, or none for a change of them all).
	/// </summary>
	public event EventHandler<TradeRouteChangedEventArgs> TradeRouteChanged;

	/// <summary>
	/// The simulation object (a child of the empire's) that holds the descriptors of the empire
	/// plans chosen, read by the panels that tell what the plans give.
	/// </summary>
	public SimulationObjectWrapper EmpirePlanSimulationWrapper { get; private set; }

	/// <summary>
	/// The empire that the local player's view holds as winner of the winter immunity, -1 for
	/// none, and its bid.
	/// </summary>
	public int LocalWinterImmunityWinnerIndex { get; set; }

	public int LocalWinterImmunityWinnerBid { get; set; }

	/// <summary>
	/// The empire's record for the end-of-game statistics: the relations that turned to war, to
	/// alliance and to peace, and the dust it spent on the marketplace (added by whoever sees the
	/// purchases).
	/// </summary>
	public int StatWarDeclarations { get; set; }

	public int StatAllianceDeclarations { get; set; }

	public int StatPeaceDeclarations { get; set; }

	public float StatDustSpentMarket { get; set; }

	/// <summary>
	/// The quests that the empire has completed, as its quest journal holds them.
	/// </summary>
	public int StatQuestCompleted
	{
		get
		{
			DepartmentOfInternalAffairs departmentOfInternalAffairs = base.Empire.GetAgency<DepartmentOfInternalAffairs>();
			if (departmentOfInternalAffairs == null || departmentOfInternalAffairs.QuestJournal == null)
			{
				return 0;
			}
			return departmentOfInternalAffairs.QuestJournal.Read(QuestState.Completed).Count;
		}
	}

	/// <summary>
	/// The turns between two choices of empire plans, as the registry sets it (at least one).
	/// </summary>
	public int EmpirePlanPeriod
	{
		get
		{
			int period = (Cyrotor.Unity.Runtime.Runtime.Registry == null) ? 0 : Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<int>(DepartmentOfPlanificationAndDevelopment.EmpirePlanPeriodRegistryPath, 0);
			return Math.Max(1, period);
		}
	}

	/// <summary>
	/// The turns left before the next turn when empire plans are chosen, the last turn of each
	/// period (0 on that turn). With a period of 10: 9 on turn 0, 0 on turn 9.
	/// </summary>
	public int EmpirePlanChoiceRemainingTurn
	{
		get
		{
			IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
			int turn = (endTurnService == null) ? 0 : Math.Max(0, endTurnService.Turn);
			int period = this.EmpirePlanPeriod;
			return period - 1 - turn % period;
		}
	}

	/// <summary>
	/// The empire plan of that class and level; null when the database holds none.
	/// </summary>
	public EmpirePlanDefinition GetEmpirePlanDefinition(StaticString empirePlanClass, int empirePlanLevel)
	{
		IDatabase<DepartmentOfIndustry.ConstructibleElement> database = Databases.GetDatabase<DepartmentOfIndustry.ConstructibleElement>(false);
		if (database == null)
		{
			return null;
		}
		return database.OfType<EmpirePlanDefinition>().FirstOrDefault((EmpirePlanDefinition match) => match.EmpirePlanClass == empirePlanClass && match.EmpirePlanLevel == empirePlanLevel);
	}

	public Booster[] GetActiveBoosters()
	{
		return this.boosters.Where((Booster booster) => booster.IsActive).ToArray();
	}

	/// <summary>
	/// The active booster of that definition, the one with the most time left; null for none.
	/// </summary>
	public Booster GetActiveBooster(StaticString boosterDefinitionName)
	{
		return this.boosters.Where((Booster booster) => booster.IsActive && booster.BoosterDefinition.Name == boosterDefinitionName).OrderByDescending((Booster booster) => booster.RemainingTime).FirstOrDefault();
	}

	/// <summary>
	/// Whether a booster of a strategic resource works for the empire.
	/// </summary>
	public bool IsThereSomeActiveStrategicResourceBooster()
	{
		return this.boosters.Exists((Booster booster) => booster.IsActive && booster.BoosterDefinition.XmlSerializableName != null && booster.BoosterDefinition.XmlSerializableName.Contains("Strategic"));
	}

	/// <summary>
	/// The turns a booster of the definition lasts on the target (the definition's duration
	/// evaluated on the target), lengthened by the empire's booster duration bonus property.
	/// </summary>
	public static int GetBoosterDurationWithBonus(Cyrotor.Unity.Game.Empire empire, SimulationObject context, BoosterDefinition boosterDefinition)
	{
		if (empire == null)
		{
			throw new ArgumentNullException("empire");
		}
		if (boosterDefinition == null)
		{
			throw new ArgumentNullException("boosterDefinition");
		}
		float duration = boosterDefinition.GetDuration(context ?? empire.SimulationObject);
		float bonus = empire.GetPropertyValue(DepartmentOfPlanificationAndDevelopment.BoosterDurationBonus);
		return (int)Math.Ceiling((double)(duration + bonus));
	}

	/// <summary>
	/// Puts the booster to work on its target and tells it.
	/// </summary>
	public void AddBooster(Booster booster, int turn)
	{
		if (booster == null)
		{
			throw new ArgumentNullException("booster");
		}
		if (this.boosters.Contains(booster))
		{
			return;
		}
		this.boosters.Add(booster);
		booster.Activate(turn);
		this.OnBoosterCollectionChange(BoosterCollectionChangeAction.Add, booster);
		if (this.BoosterActivated != null)
		{
			this.BoosterActivated(this, new BoosterCollectionChangeEventArgs(BoosterCollectionChangeAction.Add, booster));
		}
	}

	public bool RemoveBooster(Booster booster)
	{
		if (booster == null || !this.boosters.Remove(booster))
		{
			return false;
		}
		booster.Deactivate();
		this.OnBoosterCollectionChange(BoosterCollectionChangeAction.Remove, booster);
		return true;
	}

	/// <summary>
	/// Counts the boosters' turn down, and removes those whose time has run.
	/// </summary>
	public void UpdateBoosters()
	{
		foreach (Booster booster in this.boosters.ToArray())
		{
			if (booster.EndTurn())
			{
				this.RemoveBooster(booster);
			}
		}
	}

	protected override IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();
		this.EmpirePlanSimulationWrapper = new SimulationObjectWrapper("EmpirePlan");
		IDatabase<SimulationDescriptor> descriptors = Databases.GetDatabase<SimulationDescriptor>(false);
		SimulationDescriptor classDescriptor;
		if (descriptors != null && descriptors.TryGetValue(DepartmentOfPlanificationAndDevelopment.ClassEmpirePlan, out classDescriptor))
		{
			this.EmpirePlanSimulationWrapper.AddDescriptor(classDescriptor, true);
		}
		base.Empire.AddChild(this.EmpirePlanSimulationWrapper);
		base.Empire.RegisterPass("GameClientState_Turn_End", "UpdateBoosters", new Cyrotor.Unity.Game.Empire.PassDelegate(this.GameClientState_Turn_End_UpdateBoosters));
		base.Empire.RegisterPass("GameClientState_Turn_End", "ApplyEmpirePlans", new Cyrotor.Unity.Game.Empire.PassDelegate(this.GameClientState_Turn_End_ApplyEmpirePlans));
		DepartmentOfForeignAffairs departmentOfForeignAffairs = base.Empire.GetAgency<DepartmentOfForeignAffairs>();
		if (departmentOfForeignAffairs != null)
		{
			departmentOfForeignAffairs.DiplomaticRelationStateChange += this.DepartmentOfForeignAffairs_DiplomaticRelationStateChange;
		}
	}

	protected override void OnRelease()
	{
		base.OnRelease();
		DepartmentOfForeignAffairs departmentOfForeignAffairs = base.Empire.GetAgency<DepartmentOfForeignAffairs>();
		if (departmentOfForeignAffairs != null)
		{
			departmentOfForeignAffairs.DiplomaticRelationStateChange -= this.DepartmentOfForeignAffairs_DiplomaticRelationStateChange;
		}
		foreach (Booster booster in this.boosters.ToArray())
		{
			this.RemoveBooster(booster);
		}
		if (this.EmpirePlanSimulationWrapper != null)
		{
			this.EmpirePlanSimulationWrapper.Dispose();
			this.EmpirePlanSimulationWrapper = null;
		}
	}

	private IEnumerator GameClientState_Turn_End_UpdateBoosters(string context, string name)
	{
		this.UpdateBoosters();
		yield break;
	}

	private void DepartmentOfForeignAffairs_DiplomaticRelationStateChange(object sender, DiplomaticRelationStateChangeEventArgs e)
	{
		if (e.DiplomaticRelationState == null)
		{
			return;
		}
		StaticString name = e.DiplomaticRelationState.Name;
		if (name == DiplomaticRelationState.Names.War)
		{
			this.StatWarDeclarations++;
		}
		else if (name == DiplomaticRelationState.Names.Alliance)
		{
			this.StatAllianceDeclarations++;
		}
		else if (name == DiplomaticRelationState.Names.Peace)
		{
			this.StatPeaceDeclarations++;
		}
	}

	private void OnBoosterCollectionChange(BoosterCollectionChangeAction action, Booster booster)
	{
		if (this.BoosterCollectionChange != null)
		{
			this.BoosterCollectionChange(this, new BoosterCollectionChangeEventArgs(action, booster));
		}
	}

	/// <summary>
	/// What the department builds: the boosters.
	/// </summary>
	[System.Xml.Serialization.XmlType("BoosterConstructibleElement")]
	public abstract class ConstructibleElement : DepartmentOfIndustry.ConstructibleElement
	{
	}
}
