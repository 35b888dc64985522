using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// An army steered by a navy AI layer: it belongs to the commander of the water region it sails
/// in, has a role (from what its units are: land units, ships, both) and a size (how full it is,
/// against its ratio limits), and takes as main task the best of the tasks it may do.
/// </summary>
public abstract class BaseNavyArmy : ArmyWithTask, INavyGarrison, IXmlSerializable
{
	private readonly List<NavyTaskEvaluation> taskEvaluations = new List<NavyTaskEvaluation>();

	protected BaseNavyArmy()
	{
		this.UnitRatioLimit = new ArmyRatioLimit(0.75f, 0.25f, 1f);
		this.Role = BaseNavyArmy.ArmyRole.None;
		this.ArmySize = BaseNavyArmy.ArmyState.Empty;
		this.RoamingNextPosition = WorldPosition.Invalid;
	}

	/// <summary>
	/// What the army is good for, from its units.
	/// </summary>
	public enum ArmyRole
	{
		None,
		Land,
		Convoi,
		TaskForce,
		Fortress
	}

	/// <summary>
	/// How full the army is, against its ratio limits.
	/// </summary>
	public enum ArmyState
	{
		Empty,
		Low,
		Medium,
		High,
		Full
	}

	public BaseNavyCommander Commander { get; private set; }

	public ArmyRatioLimit UnitRatioLimit { get; set; }

	public BaseNavyArmy.ArmyRole Role { get; private set; }

	public BaseNavyArmy.ArmyState ArmySize { get; private set; }

	/// <summary>
	/// Where the army roams to next (invalid when it has to choose), and its path there.
	/// </summary>
	public WorldPosition RoamingNextPosition { get; set; }

	public WorldPath PathToRoamingPosition { get; set; }

	/// <summary>
	/// The tasks the army may take, with the fitness of each, from the last FilterTasks.
	/// </summary>
	public List<NavyTaskEvaluation> TaskEvaluations
	{
		get
		{
			return this.taskEvaluations;
		}
	}

	public void AssignCommander(BaseNavyCommander commander)
	{
		this.Commander = commander;
	}

	/// <summary>
	/// The movement points of the army on a full turn.
	/// </summary>
	public float GetMaximumMovement()
	{
		if (this.Garrison == null)
		{
			return 0f;
		}
		return this.Garrison.GetPropertyValue(SimulationProperties.MaximumMovement);
	}

	/// <summary>
	/// The size from the ratio of used unit slots: Empty without units, Full from the full ratio,
	/// High from the high one, Low up to the low one, Medium between.
	/// </summary>
	public virtual void UpdateState()
	{
		if (this.Garrison == null || this.Garrison.CurrentUnitSlot <= 0 || this.Garrison.MaximumUnitSlot <= 0)
		{
			this.ArmySize = BaseNavyArmy.ArmyState.Empty;
			return;
		}
		float ratio = this.Garrison.CurrentUnitSlot / (float)this.Garrison.MaximumUnitSlot;
		if (ratio >= this.UnitRatioLimit.UnitRatioForFull)
		{
			this.ArmySize = BaseNavyArmy.ArmyState.Full;
		}
		else if (ratio >= this.UnitRatioLimit.UnitRatioForHigh)
		{
			this.ArmySize = BaseNavyArmy.ArmyState.High;
		}
		else if (ratio <= this.UnitRatioLimit.UnitRatioForLow)
		{
			this.ArmySize = BaseNavyArmy.ArmyState.Low;
		}
		else
		{
			this.ArmySize = BaseNavyArmy.ArmyState.Medium;
		}
	}

	/// <summary>
	/// The role from the units: None without units, Land without ships, TaskForce with ships
	/// only, Convoi with ships carrying land units.
	/// </summary>
	public virtual void UpdateRole()
	{
		if (this.Garrison == null || this.Garrison.CurrentUnitSlot <= 0)
		{
			this.Role = BaseNavyArmy.ArmyRole.None;
		}
		else if (!this.Garrison.HasSeafaringUnits())
		{
			this.Role = BaseNavyArmy.ArmyRole.Land;
		}
		else if (this.Garrison.HasOnlySeafaringUnits(false))
		{
			this.Role = BaseNavyArmy.ArmyRole.TaskForce;
		}
		else
		{
			this.Role = BaseNavyArmy.ArmyRole.Convoi;
		}
	}

	/// <summary>
	/// Takes the fittest task the army may do (one whose army holds it with a lower fitness may be
	/// taken over), or none; true when the main task changed.
	/// </summary>
	public override bool ValidateMainTask()
	{
		this.FilterTasks();
		NavyTaskEvaluation best = null;
		for (int index = 0; index < this.taskEvaluations.Count; index++)
		{
			NavyTaskEvaluation evaluation = this.taskEvaluations[index];
			if (evaluation == null || evaluation.Task == null || evaluation.Fitness == null || evaluation.Fitness.Value < 0f)
			{
				continue;
			}
			ArmyTask task = evaluation.Task;
			if (task.AssignedArmy != null && task.AssignedArmy != this && task.CurrentAssignationFitness != null && task.CurrentAssignationFitness.Value >= evaluation.Fitness.Value)
			{
				continue;
			}
			if (best == null || evaluation.Fitness.Value > best.Fitness.Value)
			{
				best = evaluation;
			}
		}
		if (best == null)
		{
			if (this.CurrentMainTask != null)
			{
				this.Unassign();
				return true;
			}
			return false;
		}
		if (best.Task == this.CurrentMainTask)
		{
			this.CurrentMainTask.CurrentAssignationFitness = best.Fitness;
			return false;
		}
		this.Assign(best.Task, best.Fitness);
		return true;
	}

	public override void Release()
	{
		base.Release();
		this.taskEvaluations.Clear();
		this.Commander = null;
		this.RoamingNextPosition = WorldPosition.Invalid;
		this.PathToRoamingPosition = null;
	}

	/// <summary>
	/// Writes the garrison and the region of the commander (read by the layer to match the army
	/// and its commander before the army reads itself), then the role and size.
	/// </summary>
	public virtual void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("GarrisonGuid", (ulong)((this.Garrison != null) ? this.Garrison.GUID : GameEntityGUID.Zero));
		writer.WriteAttributeString<int>("CommanderRegionIndex", (this.Commander != null && this.Commander.RegionData != null) ? this.Commander.RegionData.WaterRegionIndex : -1);
		writer.WriteAttributeString<string>("Role", this.Role.ToString());
		writer.WriteAttributeString<string>("ArmySize", this.ArmySize.ToString());
	}

	public virtual void ReadXml(XmlReader reader)
	{
		string role = reader.GetAttribute("Role");
		BaseNavyArmy.ArmyRole armyRole;
		if (!string.IsNullOrEmpty(role) && Enum.TryParse<BaseNavyArmy.ArmyRole>(role, out armyRole))
		{
			this.Role = armyRole;
		}
		string size = reader.GetAttribute("ArmySize");
		BaseNavyArmy.ArmyState armyState;
		if (!string.IsNullOrEmpty(size) && Enum.TryParse<BaseNavyArmy.ArmyState>(size, out armyState))
		{
			this.ArmySize = armyState;
		}
		reader.ReadStartElement();
	}

	/// <summary>
	/// Fills TaskEvaluations with the tasks the army may take and their fitness.
	/// </summary>
	protected abstract void FilterTasks();
}
