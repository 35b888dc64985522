using System;
using System.Collections.Generic;

/// <summary>
/// The unit is struck by an attacker; it plays when the attack begins and carries the unit's
/// strike backs at the attacker.
/// </summary>
public class BattleUnitState_Defense : BattleUnitState
{
	public BattleUnitState_Defense(BattleSimulationUnit unit, int stateID, BattleUnitState_Attack attack) : base(unit, stateID, false, false)
	{
		if (attack == null)
		{
			throw new ArgumentNullException("attack");
		}

		this.Attack = attack;
		this.StrikeBacks = new List<BattleUnitState_Defense.StrikeBack>();
		this.SyncWithStateID(attack.StateID, BattleUnitState.StateSynchronization.StateSyncMode.StateBegin);
	}

	/// <summary>
	/// The attack the unit undergoes.
	/// </summary>
	public BattleUnitState_Attack Attack { get; private set; }

	public BattleSimulationUnit Attacker
	{
		get
		{
			return this.Attack.Unit;
		}
	}

	public List<BattleUnitState_Defense.StrikeBack> StrikeBacks { get; private set; }

	public override IUnitReportInstruction[] ReportUnitState()
	{
		UnitActionDefendInstruction instruction = new UnitActionDefendInstruction(this.Unit.UnitGUID, this.Attacker.UnitGUID);
		this.FillUnitActionInstruction(instruction);
		UnitActionAttackInstruction[] strikeBacks = new UnitActionAttackInstruction[this.StrikeBacks.Count];
		for (int index = 0; index < this.StrikeBacks.Count; index++)
		{
			strikeBacks[index] = this.StrikeBacks[index].Counter.CreateInstruction();
		}

		instruction.StrikeBacks = strikeBacks;
		return new IUnitReportInstruction[]
		{
			instruction
		};
	}

	/// <summary>
	/// A blow the defender gives back: Attack is the attack it answers, Counter its own attack on
	/// the attacker.
	/// </summary>
	public class StrikeBack
	{
		public StrikeBack(BattleUnitState_Attack attack, BattleUnitState_Attack counter)
		{
			this.Attack = attack;
			this.Counter = counter;
		}

		public BattleUnitState_Attack Attack { get; private set; }

		public BattleUnitState_Attack Counter { get; private set; }
	}
}
