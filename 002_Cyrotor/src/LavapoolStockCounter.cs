/*
 * Shows an empire's lavapool stock followed by the resource symbol, and attaches a tooltip that
 * explains the net lavapool property. When the empire cannot perform lavaformation, the text is
 * emptied and every tooltip field is set to null, so nothing stale stays visible. The treasury
 * agency is asserted to exist, because the stock lookup depends on it.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System.Runtime.CompilerServices;
using UnityEngine;

public class LavapoolStockCounter : MonoBehaviour
{
    public AgeTransform AgeTransform;
    public AgeTransform LavapoolStockCounterTitle;
    public AgePrimitiveLabel LavapoolStockCounterValue;

    public void RefreshContent(Empire empire)
    {
        DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
        Diagnostics.Assert(departmentOfTheTreasury != null);
        if (DepartmentOfTheInterior.CanPerformLavaformation(empire))
        {
            float lavapoolStock;
            // If the stock lookup fails, the label keeps its earlier text, but the tooltip below
            // is still set up.
            if (departmentOfTheTreasury.TryGetResourceStockValue(empire.SimulationObject, DepartmentOfTheTreasury.Resources.Lavapool, out lavapoolStock, false))
            {
                IGuiService guiService = Services.GetService<IGuiService>();
                IGuiPanelHelper guiPanelHelper = guiService.GuiPanelHelper;
                GuiElement guiElement = null;
                if (guiPanelHelper.TryGetGuiElement(DepartmentOfTheTreasury.Resources.Lavapool, out guiElement))
                {
                    // The stock comes first and the symbol string follows it, so a stock of 12 is
                    // written as 12 followed by the symbol. The cast requires that the element
                    // found is an ExtendedGuiElement.
                    this.LavapoolStockCounterValue.Text = string.Format("{0}{1}", lavapoolStock, ((ExtendedGuiElement)guiElement).SymbolString);
                }
            }
            if (this.LavapoolStockCounterValue.AgeTransform.AgeTooltip != null)
            {
                // The tooltip data describes the NetLavapool property with the empire as context.
                // StockName ties it to the stored lavapool stock.
                SimulationPropertyTooltipData simulationPropertyTooltipData = new SimulationPropertyTooltipData(SimulationProperties.NetLavapool, string.Format("{0}", 0), empire);
                simulationPropertyTooltipData.Context = empire;
                simulationPropertyTooltipData.StockName = SimulationProperties.LavapoolStock;
                this.LavapoolStockCounterValue.AgeTransform.AgeTooltip.Class = "Lavapool";
                this.LavapoolStockCounterValue.AgeTransform.AgeTooltip.Content = SimulationProperties.NetLavapool;
                this.LavapoolStockCounterValue.AgeTransform.AgeTooltip.ClientData = simulationPropertyTooltipData;
                return;
            }
        }
        else
        {
            this.LavapoolStockCounterValue.Text = string.Empty;

            if (this.LavapoolStockCounterValue.AgeTransform.AgeTooltip != null)
            {
                this.LavapoolStockCounterValue.AgeTransform.AgeTooltip.Class = null;
                this.LavapoolStockCounterValue.AgeTransform.AgeTooltip.Content = null;
                this.LavapoolStockCounterValue.AgeTransform.AgeTooltip.ClientData = null;
            }
        }
    }

}
