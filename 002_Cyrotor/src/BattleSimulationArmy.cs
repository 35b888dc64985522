using System;
using System.Collections.Generic;
using Cyrotor;

/// <summary>
/// One contender's side in the battle simulation: the contender, its group and the battle units
/// made from its garrison's units.
/// </summary>
public class BattleSimulationArmy
{
	public BattleSimulationArmy(BattleContender contender)
	{
		if (contender == null)
		{
			throw new ArgumentNullException("contender");
		}

		this.Contender = contender;
		this.Units = new List<BattleSimulationUnit>();
	}

	/// <summary>
	/// The targeting strategy the contender gives its units (the default strategy while it chose
	/// none).
	/// </summary>
	public StaticString ArmyBattleTargetingStrategy
	{
		get
		{
			if (!StaticString.IsNullOrEmpty(this.Contender.DefaultTargetingStrategy))
			{
				return this.Contender.DefaultTargetingStrategy;
			}

			return BattleEncounter.GetDefaultStrategy();
		}
	}

	public BattleContender Contender { get; private set; }

	public GameEntityGUID ContenderGUID
	{
		get
		{
			return this.Contender.GUID;
		}
	}

	public byte Group
	{
		get
		{
			return this.Contender.Group;
		}
	}

	/// <summary>
	/// Whether a unit of the army still lives, on the battlefield or waiting to come in.
	/// </summary>
	public bool HasFightingUnitAlive
	{
		get
		{
			for (int index = 0; index < this.Units.Count; index++)
			{
				if (!this.Units[index].IsDead)
				{
					return true;
				}
			}

			return false;
		}
	}

	public List<BattleSimulationUnit> Units { get; private set; }

	public BattleSimulationUnit GetUnit(GameEntityGUID unitGUID)
	{
		for (int index = 0; index < this.Units.Count; index++)
		{
			if (this.Units[index].UnitGUID == unitGUID)
			{
				return this.Units[index];
			}
		}

		return null;
	}

	public override string ToString()
	{
		return string.Format("BattleSimulationArmy {0} (group {1}, {2} units)", this.ContenderGUID, this.Group, this.Units.Count);
	}
}
