/*
 * Carries one price modifier row for display: a category, a total value and a name. It is built
 * either from plain strings or by copying the three fields of a relation-score modifier record.
 */
using Cyrotor;

public class GuiDiplomaticTermModifier
{
	public GuiDiplomaticTermModifier(string category, float totalValue, string name)
	{
		this.Category = new StaticString(category);
		this.TotalValue = totalValue;
		this.Name = new StaticString(name);
	}

	public GuiDiplomaticTermModifier(DiplomaticRelationScore.ModifiersData modifier)
	{
		this.Category = modifier.Category;
		this.TotalValue = modifier.TotalValue;
		this.Name = modifier.Name;
	}

	public StaticString Category;

	public float TotalValue;

	public StaticString Name;
}
