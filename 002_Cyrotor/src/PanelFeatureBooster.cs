/*
 * Describes a booster in a tooltip: its effects, cost, optional lava pool stock and remaining
 * active turns, stacked vertically. OnShow resolves a booster definition from a Booster, a
 * definition, a constructible tooltip or a resource tooltip. For every context except a Booster it
 * then looks up the running booster of that definition in the active player's empire. The effects
 * group is sized first, then the cost, lava pool and state groups are placed below one another,
 * and the panel height ends at the lowest shown group. The panel is hidden when no definition is
 * found.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using SimulationEffect = Cyrotor.Unity.Gui.SimulationEffect;

public class PanelFeatureBooster : PanelFeatureEffects
{
	public PanelFeatureBooster()
	{
	}

	public override StaticString InternalName
	{
		get
		{
			return "BoosterState";
		}
		protected set
		{
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		// The active player's empire supplies the running booster, cost, duration and tags used
		// below.
		IPlayerControllerRepositoryService playerControllerRepository = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
		Empire empire = playerControllerRepository.ActivePlayerController.Empire as Empire;
		Booster booster = null;
		BoosterDefinition boosterDefinition = null;
		bool showBoosterState = false;
		if (this.context is Booster)
		{
			booster = (this.context as Booster);
			boosterDefinition = booster.BoosterDefinition;
		}
		else
		{
			if (this.context is BoosterDefinition)
			{
				boosterDefinition = (this.context as BoosterDefinition);
			}
			else if (this.context is ConstructibleTooltipData)
			{
				boosterDefinition = ((this.context as ConstructibleTooltipData).Constructible as BoosterDefinition);
			}
			else if (this.context is ResourceTooltipData)
			{
				ResourceTooltipData resourceTooltipData = (ResourceTooltipData)this.context;
				StaticString boosterDefinitionName = resourceTooltipData.BoosterDefinitionName;
				// Only the resource tooltip path can turn on the state row; the other contexts
				// leave showBoosterState false.
				showBoosterState = resourceTooltipData.ShowBoosterState;
				if (!StaticString.IsNullOrEmpty(boosterDefinitionName))
				{
					IDatabase<BoosterDefinition> boosterDatabase = Databases.GetDatabase<BoosterDefinition>(false);
					boosterDefinition = boosterDatabase.GetValue(boosterDefinitionName);
				}
			}
			if (boosterDefinition != null)
			{
				DepartmentOfPlanificationAndDevelopment planification = empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
				// This may return null when no booster of the definition is running, and
				// RefreshBoosterState then shows the inactive text.
				booster = planification.GetActiveBooster(boosterDefinition.Name);
			}
		}
		if (boosterDefinition != null)
		{
			bool showLavapoolGroup = this.ShowLavapoolGroup(boosterDefinition, empire);
			IDescriptorEffectProvider descriptorProvider = boosterDefinition;
			List<SimulationEffect.EffectDescription> effectDescriptions = new List<SimulationEffect.EffectDescription>();
			IEnumerable<SimulationDescriptor> descriptors = descriptorProvider.GetDescriptors();
			if (descriptors != null)
			{
				foreach (SimulationDescriptor descriptor in descriptors)
				{
					this.simulationEffectParser.ParseSimulationDescriptor(descriptor, effectDescriptions, descriptorProvider.DefaultClass, false, null, true, false, false);
				}
			}
			EffectMapper.LoadEffects(effectDescriptions, true);
			// Group height is the effect list height plus its top and bottom margins and offsets,
			// so the cost group placed below clears the list.
			this.EffectsGroup.Height = EffectMapper.EffectsList.Height;
			this.EffectsGroup.Height += EffectMapper.EffectsList.PixelMarginTop;
			this.EffectsGroup.Height += EffectMapper.EffectsList.PixelOffsetTop;
			this.EffectsGroup.Height += EffectMapper.EffectsList.PixelMarginBottom;
			this.EffectsGroup.Height += EffectMapper.EffectsList.PixelOffsetBottom;
			int duration = 0;
			// A missing or non-numeric duration leaves duration at zero.
			int.TryParse(boosterDefinition.XmlSerializableDuration, out duration);
			// An instant booster with no duration has no state row or turn count.
			if (duration == 0 && boosterDefinition.BoosterType == BoosterDefinition.Type.Instant)
			{
				showBoosterState = false;
				TurnDuration = 0;
			}
			else
			{
				TurnDuration = DepartmentOfPlanificationAndDevelopment.GetBoosterDurationWithBonus(empire, empire.SimulationObject, boosterDefinition);
			}
			this.RefreshCost(boosterDefinition, empire);
			// Each group's Y is the bottom of the group above plus its own top offset; when the
			// lava pool group is shown it sits between the cost and state groups.
			this.CostGroup.Y = this.EffectsGroup.Y + this.EffectsGroup.Height + this.EffectsGroup.PixelOffsetTop;
			this.LavapoolStockGroup.Visible = showLavapoolGroup;
			if (showLavapoolGroup)
			{
				this.RefreshLavapool(boosterDefinition, empire);
				this.LavapoolStockGroup.Y = this.CostGroup.Y + this.CostGroup.Height + this.LavapoolStockGroup.PixelOffsetTop;
			}
			if (showBoosterState)
			{
				this.RefreshBoosterState(booster);
				this.StateGroup.Visible = true;
				if (showLavapoolGroup)
				{
					this.StateGroup.Y = this.LavapoolStockGroup.Y + this.LavapoolStockGroup.Height + this.StateGroup.PixelOffsetTop;
				}
				else
				{
					this.StateGroup.Y = this.CostGroup.Y + this.CostGroup.Height + this.StateGroup.PixelOffsetTop;
				}
			}
			else
			{
				this.StateGroup.Visible = false;
			}
			string effectsTitleText = string.Empty;
			string costTitleText = string.Empty;
			if (showLavapoolGroup)
			{
				effectsTitleText = AgeLocalizer.Instance.LocalizeString("%LavapoolTitle");
				costTitleText = AgeLocalizer.Instance.LocalizeString("%FeatureCostTitle");
			}
			else
			{
				effectsTitleText = AgeLocalizer.Instance.LocalizeString("%FeatureBoosterTitle");
				costTitleText = AgeLocalizer.Instance.LocalizeString("%FeatureBoosterCostTitle");
			}
			this.TitleLabel.Text = effectsTitleText;
			this.CostTitle.Text = costTitleText;
			if (base.IsVisible && boosterDefinition != null && empire != null)
			{
				this.RefreshLavapool(boosterDefinition, empire);
				this.RefreshCost(boosterDefinition, empire);
			}
		}
		else
		{
			this.Title.Text = string.Empty;
			// With no definition the effect list is emptied, and the panel is hidden after the
			// base show step.
			EffectMapper.LoadEffects(null, true);
		}
		yield return base.OnShow(parameters);
		// Panel height ends at the bottom of the lowest shown group: state first, then lava pool,
		// then cost. ShowLavapoolGroup returns false for a null definition, so that case falls
		// through to the cost group.
		if (showBoosterState)
		{
			base.AgeTransform.Height = this.StateGroup.Y + this.StateGroup.Height;
		}
		else if (this.ShowLavapoolGroup(boosterDefinition, empire))
		{
			base.AgeTransform.Height = this.LavapoolStockGroup.Y + this.LavapoolStockGroup.Height;
		}
		else
		{
			base.AgeTransform.Height = this.CostGroup.Y + this.CostGroup.Height;
		}
		base.AgeTransform.Visible = (boosterDefinition != null);
		yield break;
	}

	private void RefreshBoosterState(Booster booster)
	{
		if (booster != null)
		{
			string format = string.Empty;
			// Remaining time is rounded up, so 2.3 turns is shown as 3.
			int remainingTurns = Mathf.CeilToInt(booster.GetPropertyValue(SimulationProperties.RemainingTime));
			// Zero and one use the single form, multiples of ten such as 10 or 20 a separate form,
			// and other counts the plural form; $(Input) is replaced with the count.
			if (remainingTurns < 2)
			{
				format = AgeLocalizer.Instance.LocalizeString("%BoosterStateActiveSingle");
			}
			else if (remainingTurns % 10 == 0)
			{
				format = AgeLocalizer.Instance.LocalizeString("%BoosterStateActiveTen");
			}
			else
			{
				format = AgeLocalizer.Instance.LocalizeString("%BoosterStateActivePlural");
			}
			this.StateTitle.Text = format.Replace("$(Input)", remainingTurns.ToString());
		}
		else
		{
			this.StateTitle.Text = AgeLocalizer.Instance.LocalizeString("%BoosterStateInactive");
		}
	}

	private void RefreshCost(BoosterDefinition boosterDefinition, Empire empire)
	{
		int turnCount;
		string costText;
		PanelFeatureCost.ComputeCostAndTurn(base.GuiService, boosterDefinition, empire.GetAgency<DepartmentOfTheTreasury>(), empire, out costText, out turnCount);
		this.CostValue.Text = costText;
		// When value and title share a top margin they sit on one line, so the value is pushed
		// right by the title text width plus twice the title's left margin. A 40-pixel title with
		// a 5-pixel margin puts the value at 50.
		if (this.CostValue.AgeTransform.PixelMarginTop == this.CostTitle.AgeTransform.PixelMarginTop)
		{
			this.CostValue.AgeTransform.PixelMarginLeft = 2f * this.CostTitle.AgeTransform.PixelMarginLeft + this.CostTitle.Font.ComputeTextWidth(this.CostTitle.Text, this.CostTitle.ForceCaps, false);
		}
	}

	private void RefreshLavapool(BoosterDefinition boosterDefinition, Empire empire)
	{
		this.LavapoolStockTitle.Text = AgeLocalizer.Instance.LocalizeString(string.Format("%FeatureBoosterLavapoolStockTitle", new object[0]));
		DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
		// Without a treasury the title is set, but the stock value and its position are left
		// unchanged.
		if (departmentOfTheTreasury == null)
		{
			return;
		}
		float lavapoolStock = 0f;
		// If the stock cannot be read or the resource has no GUI element, the value label keeps
		// its previous text.
		if (departmentOfTheTreasury.TryGetResourceStockValue(empire.SimulationObject, DepartmentOfTheTreasury.Resources.Lavapool, out lavapoolStock, false))
		{
			IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
			GuiElement guiElement;
			if (guiPanelHelper.TryGetGuiElement(DepartmentOfTheTreasury.Resources.Lavapool, out guiElement))
			{
				this.LavapoolStockValue.Text = string.Format("{0}{1}", lavapoolStock, ((ExtendedGuiElement)guiElement).SymbolString);
			}
		}
		if (this.LavapoolStockValue.AgeTransform.PixelMarginTop == this.LavapoolStockTitle.AgeTransform.PixelMarginTop)
		{
			this.LavapoolStockValue.AgeTransform.PixelMarginLeft = 2f * this.LavapoolStockTitle.AgeTransform.PixelMarginLeft + this.LavapoolStockTitle.Font.ComputeTextWidth(this.LavapoolStockTitle.Text, this.LavapoolStockTitle.ForceCaps, false);
		}
	}

	private bool ShowLavapoolGroup(BoosterDefinition boosterDefinition, Empire empire)
	{
		if (boosterDefinition == null || empire == null)
		{
			return false;
		}
		bool showLavapool = false;
		if (boosterDefinition.Effects != null)
		{
			// Scans every transfer of every effect for a lava pool resource; adding the effect
			// count to i ends the outer loop after the first match.
			for (int i = 0; i < boosterDefinition.Effects.Length; i++)
			{
				BoosterEffect boosterEffect = boosterDefinition.Effects[i];
				if (boosterEffect != null && boosterEffect.Transfer != null)
				{
					for (int j = 0; j < boosterEffect.Transfer.Length; j++)
					{
						BoosterEffect.TransferResource transferResource = boosterEffect.Transfer[j];
						if (transferResource != null && !string.IsNullOrEmpty(transferResource.ResourceName) && transferResource.ResourceName.Equals(DepartmentOfTheTreasury.Resources.Lavapool))
						{
							showLavapool = true;
							i += boosterDefinition.Effects.Length;
							break;
						}
					}
				}
			}
		}
		// A lava pool transfer alone is not enough: the downloadable content check must pass, the
		// empire must have the FactionTraitFlames1 tag, and it must have neither the
		// AffinityVaulters nor the AffinityMezari tag.
		showLavapool &= Services.GetService<IDownloadableContentService>().IsShared(DownloadableContent19.ReadOnlyName);
		showLavapool &= empire.SimulationObject.Tags.Contains("FactionTraitFlames1");
		showLavapool &= !empire.SimulationObject.Tags.Contains("AffinityVaulters");
		return showLavapool & !empire.SimulationObject.Tags.Contains("AffinityMezari");
	}

	public AgePrimitiveLabel StateTitle;

	public AgePrimitiveLabel LavapoolStockTitle;

	public AgePrimitiveLabel LavapoolStockValue;

	public AgePrimitiveLabel CostTitle;

	public AgePrimitiveLabel CostValue;

	public AgePrimitiveLabel TitleLabel;

	public AgeTransform EffectsGroup;

	public AgeTransform LavapoolStockGroup;

	public AgeTransform CostGroup;

	public AgeTransform StateGroup;
}
