/*
 * Fills a panel with the price modifiers of the diplomatic term given as context, then sizes the
 * panel to fit them. OnLoad builds the row delegate once. OnShow collects the term's modifiers and
 * appends extra rows when the proposing empire's tags and the global season tags match the term's
 * proposition method. It then reserves one child per row and has RefreshChildrenIList call
 * RefreshPriceModifierName on each. That delegate stacks rows downward by growing
 * ModifiersContainer.Height, so OnShow zeroes that height first. The term stays in a field until
 * OnHide, because GetModifierHexaColor reads its alignment while rows are refreshed.
 */
using Cyrotor.Unity.Gui;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;

public class PanelFeatureDiplomaticTermPriceModifiers : Cyrotor.Unity.Gui.GuiPanelFeature
{

	public override StaticString InternalName
	{
		get
		{
			return "DiplomaticTermPriceModifiers";
		}
		protected set
		{
		}
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.refreshPriceModifierNameDelegate = new AgeTransform.RefreshTableItem<GuiDiplomaticTermModifier>(this.RefreshPriceModifierName);
		this.Enable();
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		// This is zeroed first because RefreshPriceModifierName adds each row's height to it;
		// without the reset, rows would start below those placed during the previous showing.
		this.ModifiersContainer.Height = 0f;
		// A context that is not a GuiDiplomaticTerm leaves the field null, and the panel hides
		// itself without building any rows.
		this.guiDiplomaticTerm = (this.context as GuiDiplomaticTerm);
		if (this.guiDiplomaticTerm == null)
		{
			base.HideWhenFinishedShowing(true);
			yield break;
		}
		List<DiplomaticRelationScore.ModifiersData> modifiers = this.guiDiplomaticTerm.GetPriceModifiers();

		List<GuiDiplomaticTermModifier> guiModifiers = new List<GuiDiplomaticTermModifier>();
		for (int i = 0; i < modifiers.Count; i++)
		{
			guiModifiers.Add(new GuiDiplomaticTermModifier(modifiers[i]));
		}

		// Each test below adds at most one row. The row's value is read from the proposing
		// empire's declaration or negotiation factor property, and the row name selects the
		// GuiElement whose title is shown. Several tests can pass at once: a declaration term
		// whose proposer has the WinterShifters5 trait during Winter and also the
		// SeasonEffectDiplomacy2 tag gets two rows.
		Empire empireWhichProposesTheTerm = this.guiDiplomaticTerm.Term.EmpireWhichProposes;

		if (empireWhichProposesTheTerm.SimulationObject.Tags.Contains(new StaticString("FactionTraitWinterShifters5")) && SimulationGlobal.GlobalTagsContains(new StaticString("Winter")) && this.guiDiplomaticTerm.Term.Definition.PropositionMethod == DiplomaticTerm.PropositionMethod.Declaration)
		{
			guiModifiers.Add(new GuiDiplomaticTermModifier("Declaration", empireWhichProposesTheTerm.GetPropertyValue(new StaticString("DiplomaticDeclarationFactor")), "DeclarationModifierWinterShifters5"));
		}
		if (empireWhichProposesTheTerm.SimulationObject.Tags.Contains(new StaticString("FactionTraitWinterShifters5")) && SimulationGlobal.GlobalTagsContains(new StaticString("Summer")) && this.guiDiplomaticTerm.Term.Definition.PropositionMethod == DiplomaticTerm.PropositionMethod.Negotiation)
		{
			guiModifiers.Add(new GuiDiplomaticTermModifier("Negociation", empireWhichProposesTheTerm.GetPropertyValue(new StaticString("DiplomaticNegotiationFactor")), "NegotiationModifierWinterShifters5"));
		}
		if (empireWhichProposesTheTerm.SimulationObject.Tags.Contains(new StaticString("SeasonEffectDiplomacy2")) && this.guiDiplomaticTerm.Term.Definition.PropositionMethod == DiplomaticTerm.PropositionMethod.Declaration)
		{
			guiModifiers.Add(new GuiDiplomaticTermModifier("Declaration", empireWhichProposesTheTerm.GetPropertyValue(new StaticString("DiplomaticDeclarationFactor")), "DiplomaticTermPriceModifierSeasonEffectDiplomacy2"));
		}
		if (empireWhichProposesTheTerm.SimulationObject.Tags.Contains(new StaticString("FactionTraitDrakkensHeatWave")) && SimulationGlobal.GlobalTagsContains(new StaticString("HeatWave")) && this.guiDiplomaticTerm.Term.Definition.PropositionMethod == DiplomaticTerm.PropositionMethod.Negotiation)
		{
			guiModifiers.Add(new GuiDiplomaticTermModifier("Negotiation", empireWhichProposesTheTerm.GetPropertyValue(new StaticString("DiplomaticNegotiationFactor")), "NegotiationModifierHeatWaveDrakkens1"));
		}
		if (empireWhichProposesTheTerm.SimulationObject.Tags.Contains(new StaticString("FactionTraitDrakkensHeatWave")) && SimulationGlobal.GlobalTagsContains(new StaticString("HeatWave")) && this.guiDiplomaticTerm.Term.Definition.PropositionMethod == DiplomaticTerm.PropositionMethod.Declaration)
		{
			guiModifiers.Add(new GuiDiplomaticTermModifier("Declaration", empireWhichProposesTheTerm.GetPropertyValue(new StaticString("DiplomaticDeclarationFactor")), "DeclarationModifierHeatWaveDrakkens1"));
		}

		// The title key depends only on whether any row exists, whether it came from the term or
		// was added above.
		if (guiModifiers.Count > 0)
		{
			this.Title.Text = AgeLocalizer.Instance.LocalizeString("%FeatureDiplomaticTermPriceModifiersTitle");
		}
		else
		{
			this.Title.Text = AgeLocalizer.Instance.LocalizeString("%FeatureNoDiplomaticTermPriceModifiersTitle");
		}
		// Reserves one child per row from the DiplomaticTermPriceModifier template; the refresh
		// then fills them in list order.
		this.ModifiersContainer.ReserveChildren(guiModifiers.Count, this.DiplomaticTermPriceModifier, "Item");
		this.ModifiersContainer.RefreshChildrenIList(guiModifiers, this.refreshPriceModifierNameDelegate, true, false);
		// This runs after the refresh, so ModifiersContainer.Height already holds the stacked
		// rows. The panel height is that value plus the container's offsets and margins.
		base.AgeTransform.Height = this.ModifiersContainer.PixelOffsetTop + this.ModifiersContainer.PixelMarginTop + this.ModifiersContainer.Height + this.ModifiersContainer.PixelMarginBottom + this.ModifiersContainer.PixelOffsetBottom;
		yield return base.OnShow(parameters);
		yield break;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		// Cleared so a hidden panel holds no term. GetModifierHexaColor reads this field, so it
		// only works while a term is shown.
		this.guiDiplomaticTerm = null;
		yield return base.OnHide(instant);
		yield break;
	}

	/// <summary>
	/// RefreshChildrenIList calls this once per row, in order. It fills the label, places the row
	/// at the current bottom of the container, and grows the container by the row's height plus
	/// spacing.
	/// </summary>
	private void RefreshPriceModifierName(AgeTransform tableItem, GuiDiplomaticTermModifier priceModifierData, int index)
	{
		tableItem.Width = this.ModifiersContainer.Width;
		tableItem.Height = 0f;
		AgePrimitiveLabel mGuiElement = tableItem.GetComponent<AgePrimitiveLabel>();

		GuiElement guiElement;
		// The row name is looked up as a GuiElement. When found, its localized title is wrapped
		// between the prefix from GetModifierHexaColor and #REVERT#; otherwise the raw name is
		// shown after a missing notice.
		if (base.GuiService.GuiPanelHelper.TryGetGuiElement(priceModifierData.Name, out guiElement))
		{
			mGuiElement.Text = GetModifierHexaColor(priceModifierData) + AgeLocalizer.Instance.LocalizeString(guiElement.Title) + "#REVERT#";
		}
		else
		{
			mGuiElement.Text = "Missing GuiElement: " + priceModifierData.Name;
		}
		// tableItem.Height was zeroed above and is read after this call to place the row.
		mGuiElement.ComputeText();
		tableItem.X = this.ModifiersContainer.HorizontalMargin;
		tableItem.Width = this.ModifiersContainer.Width - 2f * this.ModifiersContainer.HorizontalMargin;
		// Worked example with spacing 4: a first row of height 21 starts at Y 4 and the container
		// grows from 0 to 25. Since floor(10.5) * 2 = 20 differs from 21, the container gets one
		// extra pixel, so the next row starts at Y 30.
		tableItem.Y = this.ModifiersContainer.Height + this.ModifiersContainer.VerticalSpacing;
		this.ModifiersContainer.Height = this.ModifiersContainer.Height + (tableItem.Height + this.ModifiersContainer.VerticalSpacing);
		// A row height that is not an even whole number adds one more pixel to the container.
		float halfHeight = Mathf.Floor(tableItem.Height * 0.5f);
		if (halfHeight * 2f != tableItem.Height)
		{
			this.ModifiersContainer.Height = this.ModifiersContainer.Height + 1f;
		}
	}

	/// <summary>
	/// Returns the prefix placed before a row's title. Affinity rows depend on the term's
	/// alignment: for a Good term, a value above 0.1 gets the #4FFF4F# prefix and one below 0.1
	/// gets the #FF4F4F# prefix, while a Bad term swaps them. A value of exactly 0.1, or any other
	/// alignment, falls through to the plain #FFFFFF# return. Every listed chaos category gets the
	/// #FF4F4F# prefix.
	/// </summary>
	private string GetModifierHexaColor(GuiDiplomaticTermModifier priceModifierData)
	{
		if (priceModifierData.Category == DiplomaticRelationScoreModifier.Categories.Affinity)
		{
			if (this.guiDiplomaticTerm.Term.Definition.Alignment == DiplomaticTermAlignment.Good)
			{
				if (priceModifierData.TotalValue > 0.1)
				{
					return "#4FFF4F#\\7804\\ ";
				}
				if (priceModifierData.TotalValue < 0.1)
				{
					return "#FF4F4F#\\7803\\ ";
				}
			}
			else if (this.guiDiplomaticTerm.Term.Definition.Alignment == DiplomaticTermAlignment.Bad)
			{
				if (priceModifierData.TotalValue > 0.1)
				{
					return "#FF4F4F#\\7803\\ ";
				}
				if (priceModifierData.TotalValue < 0.1)
				{
					return "#4FFF4F#\\7804\\ ";
				}
			}
		}
		else if (priceModifierData.Category == DiplomaticRelationScoreModifier.Categories.DiscussionChaos || 
			priceModifierData.Category == DiplomaticRelationScoreModifier.Categories.BordersChaos || 
			priceModifierData.Category == DiplomaticRelationScoreModifier.Categories.VisionChaos || 
			priceModifierData.Category == DiplomaticRelationScoreModifier.Categories.CommercialChaos || 
			priceModifierData.Category == DiplomaticRelationScoreModifier.Categories.ResearchChaos || 
			priceModifierData.Category == DiplomaticRelationScoreModifier.Categories.MarketBanChaos || 
			priceModifierData.Category == DiplomaticRelationScoreModifier.Categories.ForceStatusChaos || 
			priceModifierData.Category == DiplomaticRelationScoreModifier.Categories.RelationStateChaos || 
			priceModifierData.Category == DiplomaticRelationScoreModifier.Categories.BlackSpotChaos)
		{
			return "#FF4F4F#\\7803\\ ";
		}
		return "#FFFFFF#";
	}

	/// <summary>
	/// Template used to create each modifier row.
	/// </summary>
	public Transform DiplomaticTermPriceModifier;

	public AgePrimitiveLabel Title;

	/// <summary>
	/// Holds the rows; its Height is reset in OnShow and grown row by row.
	/// </summary>
	public AgeTransform ModifiersContainer;

	private GuiDiplomaticTerm guiDiplomaticTerm;

	/// <summary>
	/// Built once in OnLoad and passed to every refresh.
	/// </summary>
	private AgeTransform.RefreshTableItem<GuiDiplomaticTermModifier> refreshPriceModifierNameDelegate;
}
