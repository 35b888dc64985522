/*
 * Shows a tooltip row with the current amount of a resource stock named by
 * SimulationPropertyTooltipData. OnShow reads the active player's empire through the
 * player-controller service cached in OnLoadGame, so the game must be loaded first. The amount is
 * asked of the treasury first and, if that fails, read straight from the context's simulation
 * object property. The panel is visible only when one of these two sources yields a number.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System.Collections;

public class PanelFeatureStockValue : GuiPanelFeature
{
	public AgePrimitiveLabel Title;

	public AgePrimitiveLabel Value;

	/// <summary>
	/// Set in OnLoadGame; OnShow dereferences it whenever the context names a stock.
	/// </summary>
	private IPlayerControllerRepositoryService playerControllerRepositoryService;

	public override StaticString InternalName
	{
		get
		{
			return "StockValue";
		}
		protected set
		{
		}
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.playerControllerRepositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		bool isVisible = false;
		if (this.context is SimulationPropertyTooltipData)
		{
			SimulationPropertyTooltipData tooltipData = this.context as SimulationPropertyTooltipData;
			// At least one integer digit and at most one decimal: 12.34 shows as "12.3", and 5
			// shows as "5".
			string format = "#####0.#";
			float stockValue = 0f;
			// Starts null, so if nothing is written to it, the concatenation adds nothing after
			// the space.
			string symbol = null;
			base.GuiService.TryFormatSymbol(tooltipData.Title, ref symbol, true);
			if (!StaticString.IsNullOrEmpty(tooltipData.StockName))
			{
				DepartmentOfTheTreasury departmentOfTheTreasury = this.playerControllerRepositoryService.ActivePlayerController.Empire.GetAgency<DepartmentOfTheTreasury>();
				if (departmentOfTheTreasury.TryGetResourceStockValue(tooltipData.Context.GetSimulationObject(), tooltipData.StockName, out stockValue, true))
				{
					this.Value.Text = stockValue.ToString(format) + ' ' + symbol;
					isVisible = true;
				}
				else
				{
					// Fallback for stocks the treasury cannot report: the raw property is used
					// only if the object exists and actually has it.
					SimulationObject simulationObject = tooltipData.Context.GetSimulationObject();
					if (simulationObject != null && simulationObject.ContainsProperty(tooltipData.StockName))
					{
						stockValue = simulationObject.GetPropertyValue(tooltipData.StockName);
						this.Value.Text = stockValue.ToString(format) + ' ' + symbol;
						isVisible = true;
					}
				}
			}
		}
		yield return base.OnShow(parameters);
		// Written after the base OnShow finishes, so this is the last visibility this panel sets.
		base.AgeTransform.Visible = isVisible;
		yield break;
	}
}
