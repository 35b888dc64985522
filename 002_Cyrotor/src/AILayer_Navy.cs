using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;

/// <summary>
/// The navy of a major empire: a strategy (NavyStateMachine: wait, build up, defend, take over,
/// glory) sets what the commander of each water region does; the facts of each region
/// (NavyRegionData) are counted anew each turn; and tasks on single fleets (auto exploration,
/// splitting mixed armies, reinforcing) are made here beside the commanders' tasks.
/// </summary>
public class AILayer_Navy : AILayer_BaseNavy
{
	private readonly List<BaseNavyTask> armyBasedTasks = new List<BaseNavyTask>();

	private NavyStateMachine navyStateMachine;

	public AILayer_Navy() : base("AILayer_Navy")
	{
	}

	/// <summary>
	/// The tasks on single fleets, taken by the fleets beside their commanders' tasks.
	/// </summary>
	public List<BaseNavyTask> ArmyBasedTasks
	{
		get
		{
			return this.armyBasedTasks;
		}
	}

	public NavyStateMachine NavyStateMachine
	{
		get
		{
			return this.navyStateMachine;
		}
	}

	public Game Game
	{
		get
		{
			return this.game;
		}
	}

	public IWorldPositionningService WorldPositionService
	{
		get
		{
			return this.worldPositionningService;
		}
	}

	public IVisibilityService VisibilityService
	{
		get
		{
			return this.visibilityService;
		}
	}

	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		// The strategy exists before the base initialization reads the regions and fleets.
		this.navyStateMachine = new NavyStateMachine(this);
		this.navyStateMachine.Initialize();
		yield return base.Initialize(aiEntity);
	}

	public override void Release()
	{
		for (int index = 0; index < this.armyBasedTasks.Count; index++)
		{
			if (this.armyBasedTasks[index].AssignedArmy != null)
			{
				this.armyBasedTasks[index].AssignedArmy.Unassign();
			}
		}
		this.armyBasedTasks.Clear();
		if (this.navyStateMachine != null)
		{
			this.navyStateMachine.Release();
			this.navyStateMachine = null;
		}
		base.Release();
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		if (reader.IsStartElement("NavyStateMachine"))
		{
			reader.ReadElementSerializable<NavyStateMachine>("NavyStateMachine", ref this.navyStateMachine);
		}
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		if (this.navyStateMachine != null)
		{
			writer.WriteElementSerializable<NavyStateMachine>("NavyStateMachine", ref this.navyStateMachine);
		}
	}

	/// <summary>
	/// The empire may attack the target (by its foreign affairs).
	/// </summary>
	public bool IsHostile(IGarrisonWithPosition target)
	{
		if (target == null || target.Empire == null || target.Empire == this.AIEntity.Empire)
		{
			return false;
		}
		DepartmentOfForeignAffairs departmentOfForeignAffairs = this.AIEntity.Empire.GetAgency<DepartmentOfForeignAffairs>();
		return departmentOfForeignAffairs == null || departmentOfForeignAffairs.CanAttack(target);
	}

	/// <summary>
	/// After the regions and fleets are refreshed, the strategy sets the commanders' states, which
	/// the commanders' pass turns into tasks.
	/// </summary>
	protected override void RefreshObjectives(StaticString context, StaticString pass)
	{
		base.RefreshObjectives(context, pass);
		// The strategy chooses among the fleets' commanders (one a water region the empire
		// borders): an empire with none has no navy to lead.
		if (this.NavyCommanders.Count > 0)
		{
			this.navyStateMachine.Update();
		}
	}

	/// <summary>
	/// Once the fleets chose their tasks, a fleet of an empire the AI does not control still runs
	/// when it explores on its own.
	/// </summary>
	protected override void RefreshCommanders(StaticString context, StaticString pass)
	{
		base.RefreshCommanders(context, pass);
		this.UpdateArmiesActivity();
	}

	protected override void AIPlayer_AIPlayerStateChange(object sender, System.EventArgs e)
	{
		base.AIPlayer_AIPlayerStateChange(sender, e);
		this.UpdateArmiesActivity();
	}

	/// <summary>
	/// Drops the tasks of fleets that are gone or no longer need them, then gives each fleet the
	/// ones it needs: auto exploration when it explores on its own, splitting when it mixes ships
	/// and land units, reinforcement when it is a fleet with free slots.
	/// </summary>
	protected override void GenerateArmyBasedTasks()
	{
		for (int index = this.armyBasedTasks.Count - 1; index >= 0; index--)
		{
			BaseNavyTask task = this.armyBasedTasks[index];
			BaseNavyArmy target = this.FindTaskArmy(task);
			if (target == null || !task.CheckValidity())
			{
				if (task.AssignedArmy != null)
				{
					task.AssignedArmy.Unassign();
				}
				this.armyBasedTasks.RemoveAt(index);
			}
		}
		for (int index = 0; index < this.Armies.Count; index++)
		{
			BaseNavyArmy army = this.Armies[index];
			if (army.Garrison == null)
			{
				continue;
			}
			Army garrison = army.Garrison as Army;
			if (garrison != null && garrison.CurrentAutoAction == Army.AutoActionsEnum.AutoExplore && !this.HasArmyBasedTask<NavyTask_AutoAction>(army))
			{
				this.AddArmyBasedTask(new NavyTask_AutoAction(this, army));
			}
			if (army.Garrison.HasSeafaringUnits() && !army.Garrison.HasOnlySeafaringUnits(false) && !this.HasArmyBasedTask<NavyTask_MixedArmy>(army))
			{
				this.AddArmyBasedTask(new NavyTask_MixedArmy(this, army));
			}
			if (army.Role == BaseNavyArmy.ArmyRole.TaskForce && army.ArmySize != BaseNavyArmy.ArmyState.Full && army.ArmySize != BaseNavyArmy.ArmyState.Empty && !this.HasArmyBasedTask<NavyTask_Reinforcement>(army))
			{
				this.AddArmyBasedTask(new NavyTask_Reinforcement(this, army));
			}
		}
	}

	protected override BaseNavyRegionData InstanciateRegionData(Region waterRegion)
	{
		return new NavyRegionData(waterRegion);
	}

	protected override BaseNavyArmy InstanciateNavyArmy(Army army)
	{
		return new NavyArmy(this);
	}

	protected override BaseNavyCommander InstanciateNavyCommander(BaseNavyRegionData regionData)
	{
		return new NavyCommander(this);
	}

	/// <summary>
	/// Counts anew, for each water region: the fortresses the empire holds, the cities of the
	/// empire and of others on its shores, the land regions of the empire around, the naval power
	/// of the empire and of the others in it; then its score and whether the empire may take it
	/// over.
	/// </summary>
	protected override void UpdateRegionData()
	{
		Empire empire = this.AIEntity.Empire;
		float myTotalNavalPower = 0f;
		for (int index = 0; index < this.Armies.Count; index++)
		{
			if (this.Armies[index].Garrison != null)
			{
				myTotalNavalPower += this.Armies[index].Garrison.GetPropertyValue(SimulationProperties.MilitaryPower);
			}
		}
		for (int regionIndex = 0; regionIndex < this.NavyRegions.Count; regionIndex++)
		{
			NavyRegionData regionData = this.NavyRegions[regionIndex] as NavyRegionData;
			if (regionData == null)
			{
				continue;
			}
			regionData.ForteressOwned = 0;
			for (int index = 0; index < regionData.RegionFortress.Count; index++)
			{
				if (regionData.RegionFortress[index].Occupant == empire)
				{
					regionData.ForteressOwned++;
				}
			}
			regionData.NumberOfMyCityOnTheBorder = 0;
			regionData.NumberOfEnemyCityOnTheBorder = 0;
			regionData.NumberOfMyLandRegionAround = 0;
			for (int index = 0; index < regionData.NeighbouringLandRegions.Count; index++)
			{
				Region landRegion = regionData.NeighbouringLandRegions[index];
				if (landRegion.BelongToEmpire(empire))
				{
					regionData.NumberOfMyLandRegionAround++;
				}
				City city = landRegion.City;
				if (city == null || city.Empire == null || !this.IsOnTheShoreOf(city, regionData.WaterRegionIndex))
				{
					continue;
				}
				if (city.Empire == empire)
				{
					regionData.NumberOfMyCityOnTheBorder++;
				}
				else if (city.Empire is MajorEmpire)
				{
					regionData.NumberOfEnemyCityOnTheBorder++;
				}
			}
			this.CountNavalPowers(regionData);
			regionData.RegionScore = new HeuristicValue(0f);
			regionData.RegionScore.Add(regionData.RegionFortress.Count, "Fortresses");
			regionData.RegionScore.Add(regionData.NumberOfMyCityOnTheBorder, "My cities on the shores");
			regionData.RegionScore.Add(regionData.NumberOfEnemyCityOnTheBorder * 0.5f, "Other cities on the shores");
			if (regionData.EnemyNavalPower > regionData.MyNavalPower)
			{
				regionData.RegionScore.Subtract(1f, "The others are stronger at sea here");
			}
			regionData.MayTakeRegionOver = regionData.RegionFortress.Count > regionData.ForteressOwned && regionData.EnemyNavalPower <= myTotalNavalPower;
		}
	}

	private void CountNavalPowers(NavyRegionData regionData)
	{
		regionData.MyNavalPower = 0f;
		regionData.EnemyNavalPower = 0f;
		regionData.EnemyMaximumNavalPower = 0f;
		regionData.NumberOfWaterEnemy = 0;
		for (int empireIndex = 0; empireIndex < this.game.Empires.Length; empireIndex++)
		{
			Empire other = this.game.Empires[empireIndex];
			DepartmentOfDefense departmentOfDefense = (other != null) ? other.GetAgency<DepartmentOfDefense>() : null;
			if (departmentOfDefense == null)
			{
				continue;
			}
			for (int index = 0; index < departmentOfDefense.Armies.Count; index++)
			{
				Army army = departmentOfDefense.Armies[index];
				if (army.UnitsCount == 0 || !army.HasSeafaringUnits() || this.worldPositionningService.GetRegionIndex(army.WorldPosition) != regionData.WaterRegionIndex)
				{
					continue;
				}
				float power = army.GetPropertyValue(SimulationProperties.MilitaryPower);
				if (other == this.AIEntity.Empire)
				{
					regionData.MyNavalPower += power;
				}
				else if (this.IsHostile(army))
				{
					regionData.EnemyNavalPower += power;
					regionData.NumberOfWaterEnemy++;
					if (power > regionData.EnemyMaximumNavalPower)
					{
						regionData.EnemyMaximumNavalPower = power;
					}
				}
			}
		}
	}

	/// <summary>
	/// A district of the city stands next to a tile of the water region.
	/// </summary>
	private bool IsOnTheShoreOf(City city, int waterRegionIndex)
	{
		for (int index = 0; index < city.Districts.Count; index++)
		{
			for (int orientation = 0; orientation < 6; orientation++)
			{
				WorldPosition neighbour = this.worldPositionningService.GetNeighbourTile(city.Districts[index].WorldPosition, (WorldOrientation)orientation, 1);
				if (neighbour.IsValid && this.worldPositionningService.GetRegionIndex(neighbour) == waterRegionIndex)
				{
					return true;
				}
			}
		}
		return false;
	}

	private bool HasArmyBasedTask<T>(BaseNavyArmy army) where T : BaseNavyTask
	{
		return this.armyBasedTasks.Exists((BaseNavyTask match) => match is T && match.TargetGuid == army.Garrison.GUID);
	}

	private void AddArmyBasedTask(BaseNavyTask task)
	{
		if (task.CheckValidity())
		{
			this.armyBasedTasks.Add(task);
		}
	}

	private BaseNavyArmy FindTaskArmy(BaseNavyTask task)
	{
		return this.Armies.Find((BaseNavyArmy match) => match.Garrison != null && match.Garrison.GUID == task.TargetGuid);
	}

	/// <summary>
	/// A fleet runs when the AI controls the empire, or when it explores on its own.
	/// </summary>
	private void UpdateArmiesActivity()
	{
		bool isActive = this.IsActive();
		for (int index = 0; index < this.Armies.Count; index++)
		{
			this.Armies[index].IsActive = isActive || this.Armies[index].CurrentMainTask is NavyTask_AutoAction;
		}
	}
}
