/*
 * Breaks a city's workers down into three effect lines: from population, from pacified villages
 * and from improvements. The improvement count is the number of modifiers in the camp district
 * descriptor that target PopulationBonus. It is counted only when the second show parameter is
 * tooltip data whose Context is a City with a camp. The village share is PopulationBonus minus
 * that count. Tooltip data as context also fills Value with the titled property and its symbol.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System.Collections;
using System.Collections.Generic;
using SimulationEffect = Cyrotor.Unity.Gui.SimulationEffect;

public class PanelFeatureCityPopulation : PanelFeatureEffects
{
	public AgePrimitiveLabel Value;

	protected override IEnumerator OnShow(params object[] parameters)
	{
		IPropertyEffectFeatureProvider propertyEffectFeatureProvider = base.context as IPropertyEffectFeatureProvider;
		if (base.context is SimulationPropertyTooltipData)
		{
			propertyEffectFeatureProvider = (base.context as SimulationPropertyTooltipData).Context;
			this.Value.Text = string.Empty;
		}
		if (propertyEffectFeatureProvider != null)
		{
			SimulationObject simulationObject = propertyEffectFeatureProvider.GetSimulationObject();
			float population = simulationObject.GetPropertyValue(SimulationProperties.Population);
			string populationWorkersText = string.Format(AgeLocalizer.Instance.LocalizeString("%FeaturePopulationWorkersFromPopulation"), GuiFormater.FormatGui(population, false, true, false, 1));
			float populationBonus = simulationObject.GetPropertyValue(SimulationProperties.PopulationBonus);
			float villageWorkers = 0f;
			float improvementWorkers = 0f;
			// This checks the second show parameter, not base.context, so a city passed only as
			// context adds no improvement workers.
			if (parameters.Length > 1 && parameters[1] != null && parameters[1] is SimulationPropertyTooltipData)
			{
				SimulationPropertyTooltipData simulationPropertyTooltipData = parameters[1] as SimulationPropertyTooltipData;
				if (simulationPropertyTooltipData.Context is City)
				{
					City city = simulationPropertyTooltipData.Context as City;
					if (city != null && city.Camp != null)
					{
						IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
						if (database.ContainsKey(Camp.SimulationDescriptorDistricTypeCamp))
						{
							SimulationDescriptor campDescriptor = database.GetValue(Camp.SimulationDescriptorDistricTypeCamp);
							if (campDescriptor != null && campDescriptor.SimulationModifierDescriptors.Length > 0)
							{
								// Each matching modifier counts as one worker, whatever amount the
								// modifier itself applies.
								for (int i = 0; i < campDescriptor.SimulationModifierDescriptors.Length; i++)
								{
									if (campDescriptor.SimulationModifierDescriptors[i].TargetPropertyName == SimulationProperties.PopulationBonus)
									{
										improvementWorkers += 1f;
									}
								}
							}
						}
					}
				}
			}
			// For example, a PopulationBonus of 3 with one matching camp modifier gives 2 village
			// workers and 1 improvement worker; without a camp, the whole bonus goes to villages.
			villageWorkers = populationBonus - improvementWorkers;
			string villageWorkersText = string.Format(AgeLocalizer.Instance.LocalizeString("%FeaturePopulationWorkersFromPacifiedVillages"), GuiFormater.FormatGui(villageWorkers, false, true, false, 1));
			List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription> list = new List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription>();
			list.Add(new Cyrotor.Unity.Gui.SimulationEffect.EffectDescription(populationWorkersText));
			list.Add(new Cyrotor.Unity.Gui.SimulationEffect.EffectDescription(villageWorkersText));
			// The improvements line is added only when at least one camp modifier matched, so a
			// city without a camp shows two lines.
			if (improvementWorkers > 0f)
			{
				string improvementWorkersText = string.Format(AgeLocalizer.Instance.LocalizeString("%FeaturePopulationWorkersFromImprovements"), GuiFormater.FormatGui(improvementWorkers, false, true, false, 1));
				list.Add(new Cyrotor.Unity.Gui.SimulationEffect.EffectDescription(improvementWorkersText));
			}
			this.EffectMapper.LoadEffects(list, true);
			// Same formatting as the growth panel: at most one decimal, so 12.34 shows as "12.3".
			string format = "#####0.#";
			string lpString = "";
			SimulationPropertyTooltipData tooltipData = base.context as SimulationPropertyTooltipData;
			if (tooltipData != null)
			{
				base.GuiService.TryFormatSymbol(tooltipData.Title, ref lpString, true);
				this.Value.Text = simulationObject.GetPropertyValue(tooltipData.Title).ToString(format) + ' ' + lpString;
			}
		}
		yield return base.OnShow(parameters);
		yield break;
	}
}
