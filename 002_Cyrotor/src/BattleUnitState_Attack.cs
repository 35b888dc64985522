using System;

/// <summary>
/// The unit strikes its target: a main state when it is the unit's own attack, a state played in
/// answer to an attack when it is a strike back.
/// </summary>
public class BattleUnitState_Attack : BattleUnitState
{
	public BattleUnitState_Attack(BattleSimulationUnit unit, int stateID, BattleSimulationTarget target) : base(unit, stateID, true, false)
	{
		if (target == null)
		{
			throw new ArgumentNullException("target");
		}

		this.Target = target.Duplicate();
	}

	/// <summary>
	/// The hit dealt, once resolved (see BattleSimulation.HitType).
	/// </summary>
	public BattleSimulation.HitType HitType { get; set; }

	/// <summary>
	/// Whether the attack is a strike back (it then answers another unit's attack).
	/// </summary>
	public bool IsStrikeBack { get; set; }

	public BattleSimulationTarget Target { get; private set; }

	public override IUnitReportInstruction[] ReportUnitState()
	{
		return new IUnitReportInstruction[]
		{
			this.CreateInstruction()
		};
	}

	/// <summary>
	/// The attack as it is reported (also inside the defense of the unit it strikes back from).
	/// </summary>
	public UnitActionAttackInstruction CreateInstruction()
	{
		UnitActionAttackInstruction instruction = new UnitActionAttackInstruction(this.Unit.UnitGUID);
		instruction.TargetUnitGUID = (this.Target.Unit != null) ? this.Target.Unit.UnitGUID : GameEntityGUID.Zero;
		instruction.TargetWorldPosition = this.Target.DynamicPosition;
		this.FillUnitActionInstruction(instruction);
		return instruction;
	}
}
