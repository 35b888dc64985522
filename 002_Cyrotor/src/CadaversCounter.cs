/*
 * Shows an empire's cadaver stock against the count needed for a booster, as a gauge, a
 * stock/needed label and a localized tooltip; the empire must carry the
 * FactionTraitNecrophagesRecycling tag.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;
public class CadaversCounter : MonoBehaviour
{
	public AgeTransform AgeTransform;
	public AgeTransform CadaversCounterGaugeAndValue;
	public AgeTransform CadaversCounterGauge;
	public AgePrimitiveLabel CadaversCounterGaugeValue;
	public void RefreshContent(Empire empire)
	{
		Diagnostics.Assert(empire.SimulationObject.Tags.Contains("FactionTraitNecrophagesRecycling"));
		float cadaverStock = empire.GetPropertyValue(SimulationProperties.CadaverStock);
		float cadaverCountNeeded = empire.GetPropertyValue(SimulationProperties.CadaverCountNeededToObtainBooster);
		// Fill is a percentage clamped to 0-100, e.g. 15 of 20 gives 75 and 30 of 20 stays at 100.
		this.CadaversCounterGauge.PercentRight = Mathf.Clamp(100f * cadaverStock / cadaverCountNeeded, 0f, 100f);
		this.CadaversCounterGaugeValue.Text = GuiFormater.FormatGui(cadaverStock, false, false, false, 1) + "/" + GuiFormater.FormatGui(cadaverCountNeeded, false, false, false, 1);
		this.CadaversCounterGaugeAndValue.AgeTooltip.Content = string.Format(AgeLocalizer.Instance.LocalizeString("%EmpireCadaversCounterValueDescription"), cadaverStock, cadaverCountNeeded);
	}
}
