/*
 * Base for actions aimed at a city, setting the category and the default and tooltip classes they
 * share.
 */
#region Using Directives
using Cyrotor;
#endregion Using Directives

public abstract class InfiltrationActionOnCity : InfiltrationAction<City>
{
	public static readonly string ReadonlyActionCategory = "InfiltrationActionOnCity";

	public InfiltrationActionOnCity()
	{
		this.Category = ReadonlyActionCategory;
		this.DefaultClass = "ClassCity";
		this.TooltipClass = ReadonlyCategory;
	}
}
