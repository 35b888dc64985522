/*
 * Fills the cost row of a technology tooltip from either a single-constructible or a
 * multiple-constructible context. When it has both a technology and an empire, it shows a
 * researched or unlocked title, or a research or unlock cost from
 * PanelFeatureCost.ComputeCostAndTurn. When the empire is missing but the multiple context gives a
 * non-normal state, it shows an unlocked or access-granted title, numbered by era when the era is
 * positive. Orb-unlock technologies get their own backdrop and title tints. A true third show
 * parameter hides the panel outright.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System;
using System.Collections;
using UnityEngine;

public class PanelFeatureTechnology : GuiPanelFeature
{
	public AgePrimitiveLabel CostTitle;

	public AgePrimitiveLabel CostValue;

	public AgePrimitiveImage Backdrop;

	public Color TechnologyColor;

	public Color OrbUnlockColor;

	public Color OrbUnlockTitleColor;

	public Color TechnologyTitleColor;

	protected override IEnumerator OnShow(params object[] parameters)
	{
		// When present, parameters[2] must be a bool or the cast throws.
		if (parameters.Length > 2 && (bool)parameters[2])
		{
			base.AgeTransform.Visible = false;
		}
		else
		{
			this.CostValue.Text = string.Empty;
			TechnologyDefinition technologyDefinition = null;
			Empire empire = null;
			// Only the multiple-constructible branch changes this; a single constructible always
			// leaves it Normal.
			MultipleConstructibleTooltipData.TechnologyState state = MultipleConstructibleTooltipData.TechnologyState.Normal;
			if (this.context is ConstructibleTooltipData)
			{
				ConstructibleTooltipData tooltipData = this.context as ConstructibleTooltipData;
				if (tooltipData.Constructible is TechnologyDefinition)
				{
					technologyDefinition = (tooltipData.Constructible as TechnologyDefinition);
					empire = tooltipData.Empire;
				}
			}
			else if (this.context is MultipleConstructibleTooltipData)
			{
				MultipleConstructibleTooltipData multipleConstructibleTooltipData = this.context as MultipleConstructibleTooltipData;
				technologyDefinition = multipleConstructibleTooltipData.TechnologyDefinition;
				empire = multipleConstructibleTooltipData.Empire;
				state = multipleConstructibleTooltipData.CurrentTechnologyState;
			}
			if (technologyDefinition != null && empire != null)
			{
				if (empire.GetAgency<DepartmentOfScience>().GetTechnologyState(technologyDefinition) == DepartmentOfScience.ConstructibleElement.State.Researched)
				{
					// This is an equality test, not a bit test, so a flag value combining
					// OrbUnlock with other bits takes the research wording.
					if (technologyDefinition.TechnologyFlags == DepartmentOfScience.ConstructibleElement.TechnologyFlag.OrbUnlock)
					{
						this.CostTitle.Text = "%FeatureAlreadyUnlockedTitle";
					}
					else
					{
						this.CostTitle.Text = "%FeatureAlreadyResearchedTitle";
					}
					this.CostValue.AgeTransform.Visible = false;
				}
				else
				{
					if (technologyDefinition.TechnologyFlags == DepartmentOfScience.ConstructibleElement.TechnologyFlag.OrbUnlock)
					{
						IGuiPanelHelper helper = Cyrotor.Unity.Framework.Services.GetService<IGuiService>().GuiPanelHelper;
						Diagnostics.Assert(helper != null, "Unable to access GuiPanelHelper");
						string winterTier = string.Empty;
						// Uses the localized title of the first WinterTier descriptor the panel
						// helper knows; if none matches, $WinterTierValue is replaced by an empty
						// string.
						for (int i = 0; i < technologyDefinition.Descriptors.Length; i++)
						{
							GuiElement guiElement;
							if (technologyDefinition.Descriptors[i].Type == "WinterTier" && helper.TryGetGuiElement(technologyDefinition.Descriptors[i].Name, out guiElement))
							{
								winterTier = AgeLocalizer.Instance.LocalizeString(guiElement.Title);
								break;
							}
						}
						this.CostTitle.Text = AgeLocalizer.Instance.LocalizeString("%FeatureUnlockCostTitle").Replace("$WinterTierValue", winterTier);
					}
					else
					{
						this.CostTitle.Text = "%FeatureResearchCostTitle";
					}
					this.CostValue.AgeTransform.Visible = true;
					string costString;
					int costTurns;
					// Only the cost string is used; the turn count is discarded.
					PanelFeatureCost.ComputeCostAndTurn(base.GuiService, technologyDefinition, empire.GetAgency<DepartmentOfTheTreasury>(), empire, out costString, out costTurns);
					this.CostValue.Text = costString;
					// When value and title share a row, the value is pushed right past the title:
					// a title margin of 10 and a title width of 80 give a left margin of 2*10+80 =
					// 100.
					if (this.CostValue.AgeTransform.PixelMarginTop == this.CostTitle.AgeTransform.PixelMarginTop)
					{
						this.CostValue.AgeTransform.PixelMarginLeft = 2f * this.CostTitle.AgeTransform.PixelMarginLeft + this.CostTitle.Font.ComputeTextWidth(AgeLocalizer.Instance.LocalizeString(this.CostTitle.Text), this.CostTitle.ForceCaps, false);
					}
				}
			}
			else if (technologyDefinition != null && state != MultipleConstructibleTooltipData.TechnologyState.Normal)
			{
				// Reached only through the multiple context, when no empire is given. An era of 3
				// puts "III" into the title; eras of 0 or less use the unnumbered titles.
				int technologyEraNumber = DepartmentOfScience.GetTechnologyEraNumber(technologyDefinition);
				if (technologyEraNumber > 0)
				{
					if (state == MultipleConstructibleTooltipData.TechnologyState.Unlocked)
					{
						this.CostTitle.Text = AgeLocalizer.Instance.LocalizeString("%FeatureTechnologyUnlockedTitle").Replace("$EraNumber", AgeUtils.ToRoman(technologyEraNumber));
					}
					else
					{
						this.CostTitle.Text = AgeLocalizer.Instance.LocalizeString("%FeatureTechnologyAccessGrantedTitle").Replace("$EraNumber", AgeUtils.ToRoman(technologyEraNumber));
					}
				}
				else if (state == MultipleConstructibleTooltipData.TechnologyState.Unlocked)
				{
					this.CostTitle.Text = AgeLocalizer.Instance.LocalizeString("%FeatureUnlockedTitle");
				}
				else
				{
					this.CostTitle.Text = AgeLocalizer.Instance.LocalizeString("%FeatureAccessGrantedTitle");
				}
				this.CostValue.AgeTransform.Visible = false;
			}
			// Tints are applied even when the panel ends up hidden, so they are correct the next
			// time it is shown.
			if (technologyDefinition != null && technologyDefinition.TechnologyFlags == DepartmentOfScience.ConstructibleElement.TechnologyFlag.OrbUnlock)
			{
				this.Backdrop.TintColor = this.OrbUnlockColor;
				this.CostTitle.TintColor = this.OrbUnlockTitleColor;
			}
			else
			{
				this.Backdrop.TintColor = this.TechnologyColor;
				this.CostTitle.TintColor = this.TechnologyTitleColor;
			}
			yield return base.OnShow(parameters);
			// Mirrors the two branches that filled the row: the panel is hidden with no
			// technology, or with neither an empire nor a non-normal state.
			base.AgeTransform.Visible = (technologyDefinition != null && (empire != null || state != MultipleConstructibleTooltipData.TechnologyState.Normal));
		}
		yield break;
	}
}
