/*
 * The instruction list has no setter, but its contents can still change through the reference it
 * returns.
 */
using System.Collections.Generic;

public interface IInstructionContainer
{
	List<IUnitReportInstruction> ReportInstructions { get; }

	void ReportInstruction(IUnitReportInstruction instruction);
}
