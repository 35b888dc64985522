/*
 * Passes to the base DoReportInstruction only instructions that implement
 * IReportSimulationInstruction and silently drops the rest.
 */
using Cyrotor;
using UnityEngine;
public class RoundReportSimulation : RoundReport
{
	public override void DoReportInstruction(BattleSimulationUnit unit, IUnitReportInstruction reportInstruction, bool postRound = false)
	{
		if (reportInstruction is IReportSimulationInstruction)
		{
			base.DoReportInstruction(unit, reportInstruction, postRound);
		}
	}
}
