/// <summary>
/// Per-army AI data: the commander mission the army serves, and the army mission (behaviour tree)
/// it runs for it.
/// </summary>
public class AIData_Army : AIData_GameEntity
{
	public AIData_Army()
	{
	}

	public Army Army
	{
		get
		{
			return this.GameEntity as Army;
		}
	}

	public AIArmyMission ArmyMission { get; set; }

	public AICommanderMission CommanderMission { get; set; }

	/// <summary>
	/// Binds the army to the commander mission given; the army mission it ran for another
	/// commander mission stops.
	/// </summary>
	public void AssignCommanderMission(AICommanderMission commanderMission)
	{
		if (this.CommanderMission != commanderMission && this.ArmyMission != null)
		{
			this.ArmyMission.Release();
			this.ArmyMission = null;
		}

		this.CommanderMission = commanderMission;
	}

	/// <summary>
	/// The army holds a manta (a unit of the manta type).
	/// </summary>
	public bool IsManta
	{
		get
		{
			Army army = this.Army;
			if (army == null)
			{
				return false;
			}
			foreach (Unit unit in army.Units)
			{
				if (unit.UnitDesign != null && unit.UnitDesign.CheckAgainstTag(DownloadableContent13.UnitTypeManta))
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// The army mission goes with the army; the commander mission stays with its commander.
	/// </summary>
	public override void Release()
	{
		if (this.ArmyMission != null)
		{
			this.ArmyMission.Release();
			this.ArmyMission = null;
		}

		this.CommanderMission = null;
		base.Release();
	}
}
