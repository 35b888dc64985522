using System;

/// <summary>
/// The unit dies of the blow of a killer; it plays once the killing state has ended. It is a
/// critical state: the unit's death must be known whatever the view plays.
/// </summary>
public class BattleUnitState_Death : BattleUnitState
{
	public BattleUnitState_Death(BattleSimulationUnit unit, int stateID, BattleSimulationUnit killer, int killingStateID) : base(unit, stateID, false, true)
	{
		this.Killer = killer;
		this.SyncWithStateID(killingStateID, BattleUnitState.StateSynchronization.StateSyncMode.StateEnd);
	}

	public BattleSimulationUnit Killer { get; private set; }

	public override IUnitReportInstruction[] ReportUnitState()
	{
		UnitActionDeathInstruction instruction = new UnitActionDeathInstruction(this.Unit.UnitGUID);
		this.FillUnitActionInstruction(instruction);
		UnitPerformDeathInstruction performDeath = new UnitPerformDeathInstruction(this.Unit.UnitGUID, (this.Killer != null) ? this.Killer.UnitGUID : GameEntityGUID.Zero);
		return new IUnitReportInstruction[]
		{
			instruction,
			performDeath
		};
	}
}
