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

	/// <summary>
	/// Splits the city's workers into those from population, from pacified villages, and from camp
	/// improvements.
	/// </summary>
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
			float propertyValue = simulationObject.GetPropertyValue(SimulationProperties.Population);
			string item = string.Format(AgeLocalizer.Instance.LocalizeString("%FeaturePopulationWorkersFromPopulation"), GuiFormater.FormatGui(propertyValue, false, true, false, 1));
			float propertyValue2 = simulationObject.GetPropertyValue(SimulationProperties.PopulationBonus);
			float num = 0f;
			float num2 = 0f;
			// The city is read from the second show parameter, not from the context, so
			// improvements are counted only when that parameter is present.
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
							SimulationDescriptor value = database.GetValue(Camp.SimulationDescriptorDistricTypeCamp);
							if (value != null && value.SimulationModifierDescriptors.Length > 0)
							{
								for (int i = 0; i < value.SimulationModifierDescriptors.Length; i++)
								{
									// Counts one worker per camp modifier that targets
									// PopulationBonus, whatever that modifier's value is.
									if (value.SimulationModifierDescriptors[i].TargetPropertyName == SimulationProperties.PopulationBonus)
									{
										num2 += 1f;
									}
								}
							}
						}
					}
				}
			}
			// Pacified villages are what is left of the bonus after improvements, so a bonus of 3
			// with two camp modifiers gives 1 village worker and 2 improvement workers.
			num = propertyValue2 - num2;
			string item2 = string.Format(AgeLocalizer.Instance.LocalizeString("%FeaturePopulationWorkersFromPacifiedVillages"), GuiFormater.FormatGui(num, false, true, false, 1));
			List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription> list = new List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription>();
			list.Add(new Cyrotor.Unity.Gui.SimulationEffect.EffectDescription(item));
			list.Add(new Cyrotor.Unity.Gui.SimulationEffect.EffectDescription(item2));
			// The improvements line is added only when at least one camp modifier was counted.
			if (num2 > 0f)
			{
				string item3 = string.Format(AgeLocalizer.Instance.LocalizeString("%FeaturePopulationWorkersFromImprovements"), GuiFormater.FormatGui(num2, false, true, false, 1));
				list.Add(new Cyrotor.Unity.Gui.SimulationEffect.EffectDescription(item3));
			}
			this.EffectMapper.LoadEffects(list, true);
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
