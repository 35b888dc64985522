/*
 * Shows an empire's progress toward the siege damage booster as a gauge, a "stock/needed" value
 * and a localized tooltip with the raw numbers. RefreshContent asserts that the empire has a
 * science agency and has researched TechnologyDefinitionFlames9 before reading both properties.
 */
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
		DepartmentOfScience science = empire.GetAgency<DepartmentOfScience>();
		global::Cyrotor.Diagnostics.Assert(!(science == null));

		DepartmentOfScience.ConstructibleElement.State stateofFinalTechnology = science.GetTechnologyState("TechnologyDefinitionFlames9");
		global::Cyrotor.Diagnostics.Assert(stateofFinalTechnology == DepartmentOfScience.ConstructibleElement.State.Researched);

		float siegeDamageStock = empire.GetPropertyValue(SimulationProperties.SiegeDamageStock);
		float siegeDamageNeeded = empire.GetPropertyValue(SimulationProperties.SiegeDamageNeededToObtainBooster);
		// The gauge percent is clamped to 0..100; stock 150 of needed 100 computes 150 and shows a
		// full gauge.
		this.SiegeDamageCounterGauge.PercentRight = Mathf.Clamp(100f * siegeDamageStock / siegeDamageNeeded, 0f, 100f);
		// The displayed stock is capped at the need, so 150 of 100 reads "100/100", while the
		// tooltip below still gets the uncapped 150.
		this.SiegeDamageCounterGaugeValue.Text = GuiFormater.FormatGui(Math.Min(siegeDamageStock, siegeDamageNeeded), false, false, false, 1) + "/" + GuiFormater.FormatGui(siegeDamageNeeded, false, false, false, 1);
		this.SiegeDamageCounterGaugeAndValue.AgeTooltip.Content = string.Format(AgeLocalizer.Instance.LocalizeString("%EmpireSiegeDamageCounterValueDescription"), siegeDamageStock, siegeDamageNeeded);
	}
}
