/*
 * Builds a text line of the resource costs to retrofit a hero to a new design. The hero, design
 * and empire come from OnShow, and each cost the empire cannot cover from its stock is marked in
 * red.
 */
using System.Collections;
using System.Text;
using Cyrotor;
using Cyrotor.Unity.Gui;

public class HeroEquipmentCostPanel : GuiPanel
{
	public const string Separator = " ";

	public AgePrimitiveLabel CostTitle;

	public AgePrimitiveLabel CostValue;

	public Unit Hero
	{
		get;
		set;
	}

	public UnitDesign NewDesign
	{
		get;
		set;
	}

	public Empire Empire
	{
		get;
		set;
	}

	public override void RefreshContent()
	{
		StringBuilder stringBuilder = new StringBuilder();
		DepartmentOfTheTreasury departmentOfTheTreasury = this.Empire.GetAgency<DepartmentOfTheTreasury>();
		DepartmentOfDefense departmentOfDefense = this.Empire.GetAgency<DepartmentOfDefense>();
		ConstructionCost[] retrofitCosts = departmentOfDefense.GetRetrofitCosts(this.Hero, this.NewDesign);
		for (int i = 0; i < retrofitCosts.Length; i++)
		{
			// A cost whose resource has no readable stock value is left out of the line entirely.
			if (departmentOfTheTreasury.TryGetResourceStockValue(this.Empire.SimulationObject, retrofitCosts[i].ResourceName, out float stockValue, true))
			{
				// The #FF0000# and #REVERT# markers wrap only the amount and symbol of a cost
				// above stock; a cost of 5 against a stock of 3 is red, while a cost equal to
				// stock is not.
				if (retrofitCosts[i].Value > stockValue)
				{
					stringBuilder.Append("#FF0000#");
				}
				stringBuilder.Append(GuiFormater.FormatGui(retrofitCosts[i].Value, false, true, false, 1));
				stringBuilder.Append(base.GuiService.FormatSymbol(retrofitCosts[i].ResourceName));
				if (retrofitCosts[i].Value > stockValue)
				{
					stringBuilder.Append("#REVERT#");
				}
				stringBuilder.Append(" ");
			}
		}
		this.CostValue.Text = stringBuilder.ToString();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.CostValue.Text = string.Empty;
		// Expects three parameters in the order hero, design, empire, which are then read by
		// index.
		Cyrotor.Diagnostics.Assert(parameters != null && parameters.Length == 3);
		this.Hero = (parameters[0] as Unit);
		this.NewDesign = (parameters[1] as UnitDesign);
		this.Empire = (parameters[2] as Empire);
		this.RefreshContent();
		yield break;
	}
}
