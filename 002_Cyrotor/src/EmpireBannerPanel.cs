using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Game;

/// <summary>
/// The banner at the top of the in-game screens: the active empire's treasury (its money and its
/// empire points, each with its stock and what it gains a turn) and its research a turn. Shown
/// with EmpireBannerPanel.Full, it shows the research too; the banner follows every change of the
/// treasury while it is shown.
/// </summary>
public class EmpireBannerPanel : GuiPlayerControllerPanel
{
	/// <summary>
	/// The parameter of Show for the banner with all its values.
	/// </summary>
	public const string Full = "Full";

	public AgePrimitiveLabel MoneyValue;

	public AgePrimitiveLabel EmpirePointsValue;

	public AgePrimitiveLabel ResearchValue;

	public AgeTransform FullGroup;

	private DepartmentOfTheTreasury departmentOfTheTreasury;

	public bool IsFull { get; private set; }

	public override void Bind(Empire empire)
	{
		base.Bind(empire);
		if (base.Empire != null)
		{
			this.departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
			if (this.departmentOfTheTreasury != null)
			{
				this.departmentOfTheTreasury.ResourcePropertyChange += this.DepartmentOfTheTreasury_ResourcePropertyChange;
			}
		}
		base.NeedRefresh = true;
	}

	public override void Unbind()
	{
		if (this.departmentOfTheTreasury != null)
		{
			this.departmentOfTheTreasury.ResourcePropertyChange -= this.DepartmentOfTheTreasury_ResourcePropertyChange;
			this.departmentOfTheTreasury = null;
		}
		base.Unbind();
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		if (base.Empire == null || this.departmentOfTheTreasury == null)
		{
			return;
		}
		if (this.MoneyValue != null)
		{
			this.MoneyValue.Text = this.FormatResource(DepartmentOfTheTreasury.Resources.EmpireMoney, SimulationProperties.EmpireMoney);
		}
		if (this.EmpirePointsValue != null)
		{
			this.EmpirePointsValue.Text = this.FormatResource(DepartmentOfTheTreasury.Resources.EmpirePoint, SimulationProperties.EmpirePoint);
		}
		if (this.FullGroup != null)
		{
			this.FullGroup.Visible = this.IsFull;
		}
		if (this.ResearchValue != null)
		{
			this.ResearchValue.Text = this.IsFull ? GuiFormater.FormatGui(base.Empire.GetPropertyValue(SimulationProperties.NetEmpireResearch), false, false, true, 0) : string.Empty;
		}
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		base.UseRefreshLoop = true;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		this.IsFull = false;
		if (parameters != null)
		{
			for (int index = 0; index < parameters.Length; index++)
			{
				if (parameters[index] as string == EmpireBannerPanel.Full)
				{
					this.IsFull = true;
				}
			}
		}
		yield return base.OnShow(parameters);
		this.RefreshContent();
	}

	/// <summary>
	/// The stock and the net gain a turn of the resource, followed by its symbol.
	/// </summary>
	private string FormatResource(StaticString resourceName, StaticString symbolName)
	{
		float stock;
		float net;
		this.departmentOfTheTreasury.TryGetResourceStockValue(base.Empire.SimulationObject, resourceName, out stock, true);
		this.departmentOfTheTreasury.TryGetNetResourceValue(base.Empire.SimulationObject, resourceName, out net, true);
		return GuiFormater.FormatStockAndNet(stock, net, symbolName, false);
	}

	private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
	{
		base.NeedRefresh = true;
	}
}
