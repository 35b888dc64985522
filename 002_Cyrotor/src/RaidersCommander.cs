using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// The raiders' commander of one water region: it holds the region's tasks (the layer adds the
/// interceptions), drops those no longer valid and, while the region is curious, sends ships to
/// look at the fleets of the major empires sailing there.
/// </summary>
public class RaidersCommander : BaseNavyCommander
{
	private readonly List<BaseNavyTask> navyTasks = new List<BaseNavyTask>();

	public List<BaseNavyTask> NavyTasks
	{
		get
		{
			return this.navyTasks;
		}
	}

	/// <summary>
	/// The first task of type T that matches, or null.
	/// </summary>
	public T FindTask<T>(Func<T, bool> match) where T : BaseNavyTask
	{
		for (int index = 0; index < this.navyTasks.Count; index++)
		{
			T task = this.navyTasks[index] as T;
			if (task != null && match(task))
			{
				return task;
			}
		}
		return null;
	}

	public override void GenerateNavyTasks()
	{
		for (int index = this.navyTasks.Count - 1; index >= 0; index--)
		{
			if (!this.navyTasks[index].CheckValidity())
			{
				if (this.navyTasks[index].AssignedArmy != null)
				{
					this.navyTasks[index].AssignedArmy.Unassign();
				}
				this.navyTasks.RemoveAt(index);
			}
		}
		RaidersRegionData regionData = this.RegionData as RaidersRegionData;
		if (regionData == null || regionData.CurrentRegionState == null || regionData.CurrentRegionState.Name != RaiderState_Curious.ReadonlyName)
		{
			return;
		}
		this.GenerateLookAtTasks();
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
	}

	/// <summary>
	/// A look-at task for each army of a major empire on an ocean tile of the region.
	/// </summary>
	private void GenerateLookAtTasks()
	{
		IGameService gameService = Services.GetService<IGameService>();
		Game game = (gameService != null) ? (gameService.Game as Game) : null;
		if (game == null)
		{
			return;
		}
		IWorldPositionningService worldPositionService = game.Services.GetService<IWorldPositionningService>();
		for (int empireIndex = 0; empireIndex < game.Empires.Length; empireIndex++)
		{
			if (!(game.Empires[empireIndex] is MajorEmpire))
			{
				continue;
			}
			DepartmentOfDefense departmentOfDefense = game.Empires[empireIndex].GetAgency<DepartmentOfDefense>();
			for (int index = 0; index < departmentOfDefense.Armies.Count; index++)
			{
				Army army = departmentOfDefense.Armies[index];
				if (worldPositionService.GetRegionIndex(army.WorldPosition) != this.RegionData.WaterRegionIndex || !worldPositionService.IsOceanTile(army.WorldPosition))
				{
					continue;
				}
				if (this.FindTask<RaidersTask_LookAt>((RaidersTask_LookAt match) => match.TargetGuid == army.GUID) != null)
				{
					continue;
				}
				RaidersTask_LookAt task = new RaidersTask_LookAt();
				task.Owner = this.Owner;
				task.TargetGuid = army.GUID;
				task.ResponsibleCommander = this;
				this.navyTasks.Add(task);
			}
		}
	}
}
