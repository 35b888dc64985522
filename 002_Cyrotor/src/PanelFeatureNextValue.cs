/*
 * Shows, for an infiltration-point stock tooltip, the value DepartmentOfIntelligence computes for
 * the current InfiltrateLevel plus one, followed by the title's symbol. Any other context or stock
 * leaves the panel hidden after the base show.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System.Collections;
using UnityEngine;

public class PanelFeatureNextValue : GuiPanelFeature
{
    public AgePrimitiveLabel Title;
    public AgePrimitiveLabel Value;

    public override StaticString InternalName
    {
        get
        {
            return "NextValue";
        }
        protected set
        {
        }
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
    }
    protected override IEnumerator OnShow(params object[] parameters)
    {
        bool visible = false;

        if (context is SimulationPropertyTooltipData)
        {
            SimulationPropertyTooltipData tooltipData = context as SimulationPropertyTooltipData;

            // At most one decimal digit, e.g. 12.34 becomes "12.3" and 12 becomes "12".
            string format = "#####0.#";
            string colorTitle = null;
            this.GuiService.TryFormatSymbol(tooltipData.Title, ref colorTitle, true);

            if (tooltipData.StockName == DepartmentOfTheTreasury.Resources.InfiltrationPoint)
            {
                visible = true;

                SimulationObject simulationObject = tooltipData.Context.GetSimulationObject();
                float actualValue = simulationObject.GetPropertyValue(SimulationProperties.InfiltrateLevel);
                // The current level is read from the context's simulation object and queried one
                // step ahead.
                float nextValue = DepartmentOfIntelligence.ComputeInfiltrateLevelInInfiltratePointStock(simulationObject, actualValue + 1);

                this.Value.Text = nextValue.ToString(format) + ' ' + colorTitle;
                visible = true;
            }
        }

        yield return base.OnShow(parameters);

        // Set after the base show; false unless the infiltration-point branch ran.
        this.AgeTransform.Visible = visible;
    }
}
