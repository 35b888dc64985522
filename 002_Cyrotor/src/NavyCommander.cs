using System.Collections.Generic;

/// <summary>
/// The navy commander of one water region of an empire: the navy's strategy (NavyState_*) sets
/// what it does there (nothing, build up a fleet, defend, take the region's fortresses over or
/// harass the cities around), and it makes the tasks that serve it, which the fleets of the region
/// and of the regions around take.
/// </summary>
public class NavyCommander : BaseNavyCommander
{
	private readonly List<BaseNavyTask> navyTasks = new List<BaseNavyTask>();

	public NavyCommander(AILayer_Navy navyLayer)
	{
		this.NavyLayer = navyLayer;
		this.CommanderState = NavyCommander.NavyCommanderState.Inactive;
	}

	public enum NavyCommanderState
	{
		Inactive,
		BuildUp,
		Defense,
		Takeover,
		Harrass
	}

	public AILayer_Navy NavyLayer { get; private set; }

	public NavyCommander.NavyCommanderState CommanderState { get; set; }

	public List<BaseNavyTask> NavyTasks
	{
		get
		{
			return this.navyTasks;
		}
	}

	/// <summary>
	/// The fleets of the region (ships, at least medium sized) the commander can send.
	/// </summary>
	public int NumberOfMediumSizedArmies
	{
		get
		{
			if (this.NavyLayer == null)
			{
				return 0;
			}
			int count = 0;
			for (int index = 0; index < this.NavyLayer.Armies.Count; index++)
			{
				BaseNavyArmy army = this.NavyLayer.Armies[index];
				if (army.Commander == this && (army.Role == BaseNavyArmy.ArmyRole.TaskForce || army.Role == BaseNavyArmy.ArmyRole.Convoi) && army.ArmySize >= BaseNavyArmy.ArmyState.Medium)
				{
					count++;
				}
			}
			return count;
		}
	}

	/// <summary>
	/// The fleets the commander wants: none while inactive, one to build up, take over or harass,
	/// one to defend and a second one while the enemy is stronger at sea in the region.
	/// </summary>
	public int WantedNumberOfArmies()
	{
		switch (this.CommanderState)
		{
		case NavyCommander.NavyCommanderState.Inactive:
			return 0;
		case NavyCommander.NavyCommanderState.Defense:
		{
			NavyRegionData navyRegionData = this.RegionData as NavyRegionData;
			if (navyRegionData != null && navyRegionData.EnemyNavalPower > navyRegionData.MyNavalPower)
			{
				return 2;
			}
			return 1;
		}
		default:
			return 1;
		}
	}

	/// <summary>
	/// How much the commander lacks fleets, from 0 (it has all it wants) to 1 (it has none).
	/// </summary>
	public float CommanderArmyNeed()
	{
		int wanted = this.WantedNumberOfArmies();
		if (wanted <= 0)
		{
			return 0f;
		}
		int missing = wanted - this.NumberOfMediumSizedArmies;
		if (missing <= 0)
		{
			return 0f;
		}
		return missing / (float)wanted;
	}

	/// <summary>
	/// Drops the tasks that are no longer valid or no longer serve the commander's state, then
	/// makes the missing ones: interception of the hostile fleets in the region for defense, an
	/// attack on each fortress of the region not held for take over, on each hostile city on the
	/// region's shores for harassment.
	/// </summary>
	public override void GenerateNavyTasks()
	{
		for (int index = this.navyTasks.Count - 1; index >= 0; index--)
		{
			BaseNavyTask task = this.navyTasks[index];
			if (!this.ServesState(task) || !task.CheckValidity())
			{
				if (task.AssignedArmy != null)
				{
					task.AssignedArmy.Unassign();
				}
				this.navyTasks.RemoveAt(index);
			}
		}
		if (this.NavyLayer == null || this.RegionData == null)
		{
			return;
		}
		switch (this.CommanderState)
		{
		case NavyCommander.NavyCommanderState.Defense:
			this.GenerateInterceptionTasks();
			break;
		case NavyCommander.NavyCommanderState.Takeover:
			for (int index = 0; index < this.RegionData.RegionFortress.Count; index++)
			{
				Fortress fortress = this.RegionData.RegionFortress[index];
				if (fortress != null && fortress.Occupant != this.Owner)
				{
					this.AddBlitzTask(fortress);
				}
			}
			break;
		case NavyCommander.NavyCommanderState.Harrass:
			for (int index = 0; index < this.RegionData.NeighbouringLandRegions.Count; index++)
			{
				City city = this.RegionData.NeighbouringLandRegions[index].City;
				if (city != null && city.Empire != this.Owner && this.NavyLayer.IsHostile(city))
				{
					this.AddBlitzTask(city);
				}
			}
			break;
		}
	}

	public override void Release()
	{
		base.Release();
		for (int index = 0; index < this.navyTasks.Count; index++)
		{
			if (this.navyTasks[index].AssignedArmy != null)
			{
				this.navyTasks[index].AssignedArmy.Unassign();
			}
		}
		this.navyTasks.Clear();
		this.NavyLayer = null;
	}

	private void GenerateInterceptionTasks()
	{
		Game game = this.NavyLayer.Game;
		if (game == null)
		{
			return;
		}
		for (int empireIndex = 0; empireIndex < game.Empires.Length; empireIndex++)
		{
			Empire empire = game.Empires[empireIndex];
			if (empire == null || empire == this.Owner)
			{
				continue;
			}
			DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
			if (departmentOfDefense == null)
			{
				continue;
			}
			for (int index = 0; index < departmentOfDefense.Armies.Count; index++)
			{
				Army army = departmentOfDefense.Armies[index];
				if (!NavyTask_Interception.IsInterceptable(this, army) || this.navyTasks.Exists((BaseNavyTask match) => match.TargetGuid == army.GUID))
				{
					continue;
				}
				this.navyTasks.Add(new NavyTask_Interception(this.NavyLayer, this, army));
			}
		}
	}

	private void AddBlitzTask(IGarrisonWithPosition target)
	{
		if (this.navyTasks.Exists((BaseNavyTask match) => match.TargetGuid == target.GUID))
		{
			return;
		}
		this.navyTasks.Add(new NavyTask_Blitz(this.NavyLayer, this, target));
	}

	private bool ServesState(BaseNavyTask task)
	{
		if (task is NavyTask_Interception)
		{
			return this.CommanderState == NavyCommander.NavyCommanderState.Defense;
		}
		NavyTask_Blitz blitz = task as NavyTask_Blitz;
		if (blitz != null)
		{
			if (blitz.Target is Fortress)
			{
				return this.CommanderState == NavyCommander.NavyCommanderState.Takeover;
			}
			return this.CommanderState == NavyCommander.NavyCommanderState.Harrass;
		}
		return true;
	}
}
