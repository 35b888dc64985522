/*
 * Shows a city growth tooltip. It reads the growth stock and population from the context's
 * simulation object, or from the Context of a SimulationPropertyTooltipData. These become three
 * effect lines: the stock and the growth limits at the current population and one above it. When
 * the context is tooltip data, the titled property's value is also shown with its symbol.
 */
using Cyrotor.Unity.Gui;
using System.Collections;
using System.Collections.Generic;
using SimulationEffect = Cyrotor.Unity.Gui.SimulationEffect;

public class PanelFeatureCityGrowth : PanelFeatureEffects
{
	public AgePrimitiveLabel Value;

	protected override IEnumerator OnShow(params object[] parameters)
	{
		IPropertyEffectFeatureProvider propertyEffectFeatureProvider = base.context as IPropertyEffectFeatureProvider;
		if (base.context is SimulationPropertyTooltipData)
		{
			propertyEffectFeatureProvider = (base.context as SimulationPropertyTooltipData).Context;
			// Cleared up front so that Value stays empty if the tooltip data has no provider.
			this.Value.Text = string.Empty;
		}
		if (propertyEffectFeatureProvider != null)
		{
			Cyrotor.Unity.Simulation.SimulationObject simulationObject = propertyEffectFeatureProvider.GetSimulationObject();
			List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription> list = new List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription>();
			this.Title.Text = "City growth limits";
			float growthStock = simulationObject.GetPropertyValue(SimulationProperties.CityGrowthStock);
			float population = simulationObject.GetPropertyValue(SimulationProperties.Population);
			// The upper limit is the one for the next population step and the lower is the one for
			// the current step, so population 4 asks for 5 and 4.
			float upperGrowthLimit = DepartmentOfTheInterior.ComputeGrowthLimit(simulationObject, population + 1f);
			float lowerGrowthLimit = DepartmentOfTheInterior.ComputeGrowthLimit(simulationObject, population);
			list.Add(new Cyrotor.Unity.Gui.SimulationEffect.EffectDescription(string.Format(AgeLocalizer.Instance.LocalizeString("%PanelFeatureCityGrowthStockFormat"), GuiFormater.FormatGui(growthStock, false, true, false, 1))));
			list.Add(new Cyrotor.Unity.Gui.SimulationEffect.EffectDescription(string.Format(AgeLocalizer.Instance.LocalizeString("%PanelFeatureCityGrowthUpperLimitFormat"), GuiFormater.FormatGui(upperGrowthLimit, false, true, false, 1))));
			list.Add(new Cyrotor.Unity.Gui.SimulationEffect.EffectDescription(string.Format(AgeLocalizer.Instance.LocalizeString("%PanelFeatureCityGrowthLowerLimitFormat"), GuiFormater.FormatGui(lowerGrowthLimit, false, true, false, 1))));
			this.EffectMapper.LoadEffects(list, true);
			// Shows at most one decimal and no group separators, so 12.34 shows as "12.3" and 7
			// shows as "7".
			string format = "#####0.#";
			string lpString = "";
			SimulationPropertyTooltipData tooltipData = base.context as SimulationPropertyTooltipData;
			if (tooltipData != null)
			{
				base.GuiService.TryFormatSymbol(tooltipData.Title, ref lpString, true);
				// The value, a space and the symbol string that TryFormatSymbol filled in for the
				// property title; if nothing is filled in, only a trailing space follows.
				this.Value.Text = simulationObject.GetPropertyValue(tooltipData.Title).ToString(format) + ' ' + lpString;
			}
		}
		yield return base.OnShow(parameters);
		yield break;
	}
}
