/*
 * Base for actions aimed at a major empire, setting the category and the default and tooltip
 * classes they share.
 */
#region Using Directives
using Cyrotor;
#endregion Using Directives

public abstract class InfiltrationActionOnEmpire : InfiltrationAction<MajorEmpire>
{
	public static readonly string ReadonlyActionCategory = "InfiltrationActionOnEmpire";

	public InfiltrationActionOnEmpire()
	{
		this.Category = ReadonlyActionCategory;
		this.DefaultClass = "ClassEmpire";
		this.TooltipClass = ReadonlyCategory;
	}
}
