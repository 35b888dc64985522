using System;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class SiegeDamageCounter : MonoBehaviour
{
	public AgeTransform AgeTransform;
	public AgeTransform SiegeDamageCounterGaugeAndValue;
	public AgeTransform SiegeDamageCounterGauge;
	public AgePrimitiveLabel SiegeDamageCounterGaugeValue;

	public void RefreshContent(Empire empire)
	{
		DepartmentOfScience agency = empire.GetAgency<DepartmentOfScience>();
		global::Cyrotor.Diagnostics.Assert(!(agency == null));

		// Callers are expected to show this counter only once this technology is researched.
		DepartmentOfScience.ConstructibleElement.State stateofFinalTechnology = agency.GetTechnologyState("TechnologyDefinitionFlames9");
		global::Cyrotor.Diagnostics.Assert(stateofFinalTechnology == DepartmentOfScience.ConstructibleElement.State.Researched);

		float propertyValue = empire.GetPropertyValue(SimulationProperties.SiegeDamageStock);
		float propertyValue2 = empire.GetPropertyValue(SimulationProperties.SiegeDamageNeededToObtainBooster);
		// Fill percent is clamped to 0..100. Stock 30 of 120 needed gives 25.
		this.SiegeDamageCounterGauge.PercentRight = Mathf.Clamp(100f * propertyValue / propertyValue2, 0f, 100f);
		// The shown stock is capped at the needed amount, so 150 of 120 reads "120/120".
		this.SiegeDamageCounterGaugeValue.Text = GuiFormater.FormatGui(Math.Min(propertyValue, propertyValue2), false, false, false, 1) + "/" + GuiFormater.FormatGui(propertyValue2, false, false, false, 1);
		// The tooltip gets the raw, unclamped stock and target as its two format arguments.
		this.SiegeDamageCounterGaugeAndValue.AgeTooltip.Content = string.Format(AgeLocalizer.Instance.LocalizeString("%EmpireSiegeDamageCounterValueDescription"), propertyValue, propertyValue2);
	}
}
