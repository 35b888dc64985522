/*
 * Tooltip panel listing, for a city, the chance of each anti-spy outcome, followed by a localized
 * explanation. OnLoadGame localizes one title per outcome. OnShow turns the city's anti-spy value
 * into per-outcome shares, hands them to the inherited effect mapper, then stacks the description
 * group below the mapped effects and resizes the background and the panel. When the city belongs
 * to the active player and is rounding up, each share also shows the change the per-turn bonus
 * would bring.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimulationEffect = Cyrotor.Unity.Gui.SimulationEffect;

public class PanelFeatureAntiSpyResume : PanelFeatureEffects
{
	public AgePrimitiveImage Background;

	public AgeTransform AntiSpyGroup;

	public AgePrimitiveLabel AntiSpyDescription;

	private string[] antiSpyResultTitles;

	private List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription> effectDescriptions = new List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription>();

	protected override IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();
		// Replaces the default effects key only after the base initialization has run.
		this.defaultEffects = (StaticString)"%FeatureAntiSpyResultTitle";
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		DepartmentOfIntelligence.AntiSpyResult[] antiSpyResults = DepartmentOfIntelligence.GetAntiSpyResults();
		// Titles follow the order of the outcome array, and OnShow reads them by the positions of
		// the percent array, so the two arrays must match in order and length.
		this.antiSpyResultTitles = new string[antiSpyResults.Length];
		for (int index = 0; index < antiSpyResults.Length; ++index)
		{
			// Example: an outcome that formats as Caught gives the key %CaughtTitle.
			this.antiSpyResultTitles[index] = AgeLocalizer.Instance.LocalizeString(string.Format("%{0}Title", antiSpyResults[index]));
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		// The list is cleared on every show so entries never accumulate; if the context is not
		// property tooltip data, an empty list is loaded.
		this.effectDescriptions.Clear();
		if (this.context is SimulationPropertyTooltipData)
		{

			SimulationPropertyTooltipData tooltipData = this.context as SimulationPropertyTooltipData;
			City city = tooltipData.Context as City;

			// gerçek değer
			float antiSpyValue = DepartmentOfIntelligence.GetCityAntiSpyValue(city);

			// gerçek değere göre dizi
			float antiSpyArraySum;
			float[] antiSpyPercentArray;
			DepartmentOfIntelligence.FillAntiSpyPercentArray(antiSpyValue, out antiSpyPercentArray, out antiSpyArraySum);

			// The prediction adds the rounded per-turn bonus, e.g. a value of 10 with a bonus of
			// 2.6 gives 13.
			float antiSpyPredictionValue = antiSpyValue + UnityEngine.Mathf.Round(city.GetPropertyValue((StaticString)"RoundUpBonusPerTurn"));
			float antiSpyPredictionArraySum;
			float[] antiSpyPredictionPercentArray;
			DepartmentOfIntelligence.FillAntiSpyPercentArray(antiSpyPredictionValue, out antiSpyPredictionPercentArray, out antiSpyPredictionArraySum);

			string format = "{0}: {1}";
			IPlayerControllerRepositoryService playerControllerRepository = Game.Services.GetService<IPlayerControllerRepositoryService>();
			int activePlayerEmpireIndex = playerControllerRepository.ActivePlayerController.Empire.Index;
			// The third placeholder is added only for the active player's own city while it is
			// rounding up; other cases format just two arguments.
			if (city.IsRoundingUp && city.Empire.Index == activePlayerEmpireIndex)
			{
				format += " #12CA00#({2})#REVERT#";
			}

			string antiSpyResultTitle = string.Empty;
			float highBound = 0;
			float predictionBonus = 0;
			string predictionStr = string.Empty;
			for (int i = 0; i < antiSpyPercentArray.Length; ++i)
			{
				antiSpyResultTitle = this.antiSpyResultTitles[i];
				// Each share is its entry divided by the array sum, e.g. entries 1 and 3 with a
				// sum of 4 give 0.25 and 0.75.
				highBound = antiSpyPercentArray[i] / antiSpyArraySum;
				if (city.IsRoundingUp && city.Empire.Index == activePlayerEmpireIndex)
				{
					// This is the predicted share minus the current share, e.g. 0.30 against 0.25
					// gives 0.05. A "+" is prefixed only when the difference is zero or positive.
					predictionBonus = antiSpyPredictionPercentArray[i] / antiSpyPredictionArraySum - highBound;
					predictionStr = predictionBonus >= 0f ? "+" : string.Empty;
					predictionStr += GuiFormater.FormatGui(predictionBonus, true, false, false, 1);
					this.effectDescriptions.Add(new Cyrotor.Unity.Gui.SimulationEffect.EffectDescription(string.Format(format, antiSpyResultTitle, GuiFormater.FormatGui(highBound, true, false, false, 1), predictionStr)));
				}
				else
				{
					this.effectDescriptions.Add(new Cyrotor.Unity.Gui.SimulationEffect.EffectDescription(string.Format(format, antiSpyResultTitle, GuiFormater.FormatGui(highBound, true, false, false, 1))));
				}
			}
		}
		// The effects are loaded before base.OnShow; the layout that follows reads the mapper's
		// resulting height.
		EffectMapper.LoadEffects(this.effectDescriptions, true);
		yield return base.OnShow(parameters);
		// The description group sits below the effect list, at the mapper's height plus the
		// mapper's top margin plus the group's own top margin.
		AntiSpyGroup.Y = base.EffectMapper.GetComponent<AgeTransform>().Height + base.EffectMapper.GetComponent<AgeTransform>().PixelMarginTop + AntiSpyGroup.PixelMarginTop;
		this.AntiSpyDescription.Text = AgeLocalizer.Instance.LocalizeString("%EspionageAntiSpyDescription");
		// The height comes from the wrapped lines plus margins, e.g. 3 lines at 18 with margins of
		// 4 and 4 gives 62.
		this.AntiSpyGroup.Height = this.AntiSpyDescription.Font.LineHeight * this.AntiSpyDescription.TextLines.Count + this.AntiSpyDescription.AgeTransform.PixelMarginTop + this.AntiSpyDescription.AgeTransform.PixelMarginBottom;
		this.Background.AgeTransform.Height = base.EffectMapper.GetComponent<AgeTransform>().Height + this.Title.GetComponent<AgeTransform>().Height;
		// The panel ends at the bottom of the description group.
		this.AgeTransform.Height = AntiSpyGroup.Y + AntiSpyGroup.Height;
		yield break;
	}
}
