using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// What a constructible costs (the context, an ICostFeatureProvider: the constructible, the empire
/// that pays and the context its costs are valued in), and, unless DisplayTurnCost is off, how many
/// turns the empire's income takes to gather it.
/// </summary>
public class PanelFeatureCost : GuiPanelFeature
{
	public AgePrimitiveLabel CostTitle;

	public AgePrimitiveLabel CostValue;

	public AgePrimitiveLabel TurnValue;

	public PanelFeatureCost()
	{
		this.DisplayTurnCost = true;
	}

	public bool DisplayTurnCost { get; set; }

	public override StaticString InternalName
	{
		get
		{
			return "Cost";
		}
		protected set
		{
		}
	}

	/// <summary>
	/// The costs of the constructible as the empire pays them, and the turns its net income takes
	/// to gather the first of them (-1 when it gathers none of it).
	/// </summary>
	public static void ComputeCostAndTurn(Cyrotor.Unity.Gui.IGuiService guiService, ConstructibleElement constructibleElement, DepartmentOfTheTreasury departmentOfTheTreasury, Empire empire, out string costString, out int turns)
	{
		PanelFeatureCost.ComputeCostAndTurn(guiService, constructibleElement, departmentOfTheTreasury, empire, (empire != null) ? empire.SimulationObject : null, out costString, out turns);
	}

	public static void ComputeCostAndTurn(Cyrotor.Unity.Gui.IGuiService guiService, ConstructibleElement constructibleElement, DepartmentOfTheTreasury departmentOfTheTreasury, Empire empire, Cyrotor.Unity.Simulation.SimulationObject context, out string costString, out int turns)
	{
		turns = -1;
		if (constructibleElement == null)
		{
			costString = "-";
			return;
		}
		IConstructionCost[] costs = constructibleElement.Costs;
		costString = GuiFormater.FormatCost(empire, costs, false, 1, context);
		if (costs == null || costs.Length == 0 || costs[0] == null || departmentOfTheTreasury == null || context == null)
		{
			return;
		}
		float cost = DepartmentOfTheTreasury.GetProductionCostWithBonus(context, constructibleElement, costs[0], true);
		float income;
		if (cost <= 0f)
		{
			turns = 0;
		}
		else if (departmentOfTheTreasury.TryGetNetResourceValue(context, costs[0].ResourceName, out income, true) && income > 0f)
		{
			turns = Mathf.CeilToInt(cost / income);
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		ICostFeatureProvider provider = this.context as ICostFeatureProvider;
		string costString = "-";
		int turns = -1;
		if (provider != null && provider.Constructible != null)
		{
			Empire empire = provider.Empire;
			DepartmentOfTheTreasury departmentOfTheTreasury = (empire != null) ? empire.GetAgency<DepartmentOfTheTreasury>() : null;
			Cyrotor.Unity.Simulation.SimulationObject context = (provider.Context != null) ? provider.Context.SimulationObject : ((empire != null) ? empire.SimulationObject : null);
			PanelFeatureCost.ComputeCostAndTurn(base.GuiService, provider.Constructible, departmentOfTheTreasury, empire, context, out costString, out turns);
		}
		if (this.CostValue != null)
		{
			this.CostValue.Text = costString;
		}
		if (this.TurnValue != null)
		{
			this.TurnValue.AgeTransform.Visible = this.DisplayTurnCost && turns >= 0;
			this.TurnValue.Text = QueueGuiItem.FormatNumberOfTurns((turns >= 0) ? turns : int.MaxValue);
		}
		yield return base.OnShow(parameters);
		base.AgeTransform.Visible = (provider != null && provider.Constructible != null);
	}
}
