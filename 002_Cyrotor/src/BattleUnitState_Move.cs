/*
 * Records a unit walking a path on the battlefield, and reports it as one move instruction
 * carrying the path, the final facing, and the state's battle actions and additive instructions.
 */
using System;

/// <summary>
/// The unit walks a path on the battlefield, one of its main states.
/// </summary>
public class BattleUnitState_Move : BattleUnitState
{
	/// <summary>
	/// An action state, not a critical one; the path array is kept by reference, not copied.
	/// </summary>
	public BattleUnitState_Move(BattleSimulationUnit unit, int stateID, WorldPosition[] path, WorldOrientation finalOrientation) : base(unit, stateID, true, false)
	{
		if (path == null)
		{
			throw new ArgumentNullException("path");
		}

		this.Path = path;
		this.FinalOrientation = finalOrientation;
	}

	public WorldOrientation FinalOrientation { get; private set; }

	public WorldPosition[] Path { get; private set; }

	public override IUnitReportInstruction[] ReportUnitState()
	{
		UnitActionMoveInstruction instruction = new UnitActionMoveInstruction(this.Unit.UnitGUID);
		instruction.Path = this.Path;
		instruction.FinalOrientation = this.FinalOrientation;
		this.FillUnitActionInstruction(instruction);
		return new IUnitReportInstruction[]
		{
			instruction
		};
	}
}
