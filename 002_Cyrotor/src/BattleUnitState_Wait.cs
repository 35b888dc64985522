/// <summary>
/// The unit spends its turn without moving or attacking (no target within reach).
/// </summary>
public class BattleUnitState_Wait : BattleUnitState
{
	public BattleUnitState_Wait(BattleSimulationUnit unit, int stateID) : base(unit, stateID, true, false)
	{
	}

	public override IUnitReportInstruction[] ReportUnitState()
	{
		UnitActionWaitInstruction instruction = new UnitActionWaitInstruction(this.Unit.UnitGUID);
		this.FillUnitActionInstruction(instruction);
		return new IUnitReportInstruction[]
		{
			instruction
		};
	}
}
