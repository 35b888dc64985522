/*
 * Passes every instruction unchanged to RoundReport's DoReportInstruction, so it records the same
 * as the base class.
 */
using Cyrotor;
using UnityEngine;
public class RoundReportTargeting : RoundReport
{
	public override void DoReportInstruction(BattleSimulationUnit unit, IUnitReportInstruction reportInstruction, bool postRound = false)
	{
		base.DoReportInstruction(unit, reportInstruction, postRound);
	}
}
