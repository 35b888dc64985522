/*
 * Shows one unit or hero offered on the marketplace as a row in a tradables list. Bind fetches the
 * actual Unit from the trade management service using the tradable's GUID. It then finds the
 * GuiElement for the unit's body, and for a TradableHero also the GuiElement of its UnitProfile;
 * any failed step hides the row and returns. RefreshContent requires all of these and then fills
 * the name, level, class, attributes, prices and tooltip. The DisplayPriceLevel override shows the
 * remaining turns instead of a price level while the hero is exclusive to the viewing empire. The
 * inspect callback opens a read-only modal for the unit or hero.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Sound;
using System;
using UnityEngine;

public class TradableUnitLine : TradableLine
{
	/// <summary>
	/// Unlike the other properties, this setter is internal, so other code in the assembly can
	/// assign it.
	/// </summary>
	public TradableUnit TradableUnit { get; internal set; }

	public string Class { get; private set; }

	public int Level { get; private set; }

	public AgePrimitiveImage UnitImage;

	public AgePrimitiveLabel NameLabel;

	public AgePrimitiveImage ClassImage;

	public AgePrimitiveLabel LevelLabel;

	public PanelFeatureAttributes PanelFeatureAttributes;

	public AgeTransform ExclusiveGroup;

	public AgePrimitiveLabel ExclusiveTurnsLabel;

	public AgeControlButton InspectButton;

	private GuiElement unitGuiElement;

	private GuiElement heroGuiElement;

	private Unit unit;

	public override Tradable Tradable
	{
		get
		{
			return this.TradableUnit;
		}
	}

	public override void Bind(ITradable tradable, Empire empire, TradablesListPanel parent)
	{
		base.Bind(tradable, empire, parent);
		this.TradableUnit = (tradable as TradableUnit);
		Diagnostics.Assert(this.TradableUnit != null, "Trying to bind a non-unit tradable to a TradableUnitLine");
		ITradeManagementService service = Services.GetService<IGameService>().Game.Services.GetService<ITradeManagementService>();
		// The Unit itself is not carried by the tradable; it is retrieved by GUID and cached for
		// RefreshContent, the tooltip and the inspect modal.
		if (!service.TryRetrieveUnit(this.TradableUnit.GameEntityGUID, out this.unit))
		{
			Diagnostics.LogError("Cannot get the Unit from TradableUnit with GUID {0}", new object[]
			{
				this.TradableUnit.GameEntityGUID
			});
			this.AgeTransform.Visible = false;
			return;
		}
		// The GuiElement is keyed by the name of the design's body definition, and its icon is
		// used for non-hero units.
		if (!this.guiPanelHelper.TryGetGuiElement(this.unit.UnitDesign.UnitBodyDefinitionReference.Name, out this.unitGuiElement))
		{
			Diagnostics.LogError("Cannot find a GuiElement for the unit design {0}", new object[]
			{
				this.unit.UnitDesign.UnitBodyDefinitionReference.Name
			});
			this.AgeTransform.Visible = false;
			return;
		}
		TradableHero tradableHero = this.TradableUnit as TradableHero;
		if (tradableHero != null)
		{
			// Hero designs must be UnitProfiles, because the hero portrait comes from the
			// GuiElement named by ProfileGuiElementName.
			UnitProfile unitProfile = this.unit.UnitDesign as UnitProfile;
			if (unitProfile == null)
			{
				Diagnostics.LogError("The hero unit design {0} is not a hero unit profile.", new object[]
				{
					this.unit.UnitDesign
				});
				this.AgeTransform.Visible = false;
				return;
			}
			if (!this.guiPanelHelper.TryGetGuiElement(unitProfile.ProfileGuiElementName, out this.heroGuiElement))
			{
				Diagnostics.LogError("Cannot find a GuiElement for the hero unit profile {0}", new object[]
				{
					unitProfile.ProfileGuiElementName
				});
				this.AgeTransform.Visible = false;
				return;
			}
		}
	}

	public override void Unbind()
	{
		// The inspect button's GameObject is told to reset its interaction state before the unit
		// references are dropped.
		this.InspectButton.gameObject.SendMessage("OnResetInteraction");
		this.heroGuiElement = null;
		this.unitGuiElement = null;
		this.unit = null;
		this.TradableUnit = null;
		AgeTooltip ageTooltip = this.AgeTransform.AgeTooltip;
		if (ageTooltip != null)
		{
			ageTooltip.ClientData = null;
		}
		base.Unbind();
	}

	public override void RefreshContent()
	{
		// This mirrors Bind's failure cases, including the hero portrait element, so a partially
		// bound row is skipped with a warning.
		if (this.unit == null || this.unitGuiElement == null || this.unit.UnitDesign == null || (this.TradableUnit is TradableHero && this.heroGuiElement == null))
		{
			Diagnostics.LogWarning("Skipping refresh of {0} as it doesn't look consistent", new object[]
			{
				this.TradableUnit.ToString()
			});
			return;
		}
		base.RefreshContent();
		this.LocalizedName = this.FetchName();
		// The shown level is the unit's stored level plus one, so a stored 0 displays as 1.
		this.Level = this.unit.Level + 1;
		this.Price = this.TradableUnit.GetPriceWithSalesTaxes(0, this.empire, 1f);
		this.PriceLevel = this.Price - this.TradableUnit.GetReferencePriceWithSalesTaxes(TradableTransactionType.Buyout, this.empire);
		this.DisplayUnitImage();
		this.DisplayClass();
		this.NameLabel.SetTextTruncated(this.LocalizedName, '.');
		this.DisplayLevel();
		// The attributes panel receives the unit's name and the unit itself; Awake already forced
		// its attribute class.
		this.PanelFeatureAttributes.Refresh(new object[]
		{
			this.unit.Name,
			this.unit
		});
		this.DisplayPrice();
		// The override below may replace the PriceLevel computed above.
		this.DisplayPriceLevel();
		AgeTooltip ageTooltip = this.AgeTransform.AgeTooltip;
		if (ageTooltip != null)
		{
			ageTooltip.Class = "Unit";
			// The Unit tooltip class receives the Unit object itself as its data.
			ageTooltip.ClientData = this.unit;
			ageTooltip.Content = (string)this.unit.UnitDesign.Name;
		}
	}

	/// <summary>
	/// Fixes the attributes class once, when the component wakes, so every later Refresh uses
	/// "ClassTradableUnit".
	/// </summary>
	protected virtual void Awake()
	{
		this.PanelFeatureAttributes.ForceAttributesClass("ClassTradableUnit");
	}

	protected override void DisplayPriceLevel()
	{
		// A unit counts as exclusive when its exclusion bits are exactly the complement of the
		// empire's bits. For example, empire bits 0b0100 are matched by exclusion bits with every
		// bit set except that one, meaning every other empire is excluded.
		bool isExclusive = this.TradableUnit.EmpireExclusionBits == ~this.empire.Bits;
		if (isExclusive)
		{
			this.PriceLevelGroup.Visible = false;
			this.ExclusiveGroup.Visible = true;
			Game game = Services.GetService<IGameService>().Game as Game;
			float elapsedTurns = game.Turn - this.TradableUnit.TurnWhenFirstPlacedOnMarket;
			float exclusivityDuration = this.empire.GetPropertyValue(SimulationProperties.DurationOfHeroesExclusivity);
			// Remaining turns are the exclusivity duration minus the turns since the unit first
			// appeared, rounded up: a duration of 10, current turn 17 and first turn 12 give 10 -
			// 5 = 5. A fractional 4.5 would round up to 5.
			int remainingExclusiveTurns = Mathf.CeilToInt(exclusivityDuration - elapsedTurns);
			this.ExclusiveTurnsLabel.Text = GuiFormater.FormatGui(remainingExclusiveTurns);
			AgeTooltip ageTooltip = this.ExclusiveGroup.GetComponent<AgeTransform>().AgeTooltip;
			if (ageTooltip != null)
			{
				ageTooltip.Content = AgeLocalizer.Instance.LocalizeString("%MarketplaceTradableHeroExclusiveDescription").Replace("$ExclusiveTurns", GuiFormater.FormatGui(remainingExclusiveTurns));
			}
			// Exclusive rows get a PriceLevel of negative infinity, below any finite price
			// difference, replacing the value RefreshContent computed.
			this.PriceLevel = float.NegativeInfinity;
		}
		else
		{
			this.PriceLevelGroup.Visible = true;
			this.ExclusiveGroup.Visible = false;
			base.DisplayPriceLevel();
		}
	}

	protected virtual void OnDestroy()
	{
		// Releases what the attributes panel loaded once this component is destroyed.
		this.PanelFeatureAttributes.Unload();
	}

	/// <summary>
	/// Heroes use the design's LocalizedName as it is, while other units localize the design's
	/// Title key.
	/// </summary>
	private string FetchName()
	{
		TradableHero tradableHero = this.TradableUnit as TradableHero;
		if (tradableHero != null)
		{
			return this.unit.UnitDesign.LocalizedName;
		}
		return AgeLocalizer.Instance.LocalizeString(this.unit.UnitDesign.Title);
	}

	/// <summary>
	/// Heroes show their profile portrait, and other units show their body icon. A missing texture
	/// leaves the previous image in place.
	/// </summary>
	private void DisplayUnitImage()
	{
		TradableHero tradableHero = this.TradableUnit as TradableHero;
		if (tradableHero != null)
		{
			Texture2D heroImage;
			if (this.guiPanelHelper.TryGetTextureFromIcon(this.heroGuiElement, GuiPanel.IconSize.Small, out heroImage))
			{
				this.UnitImage.Image = heroImage;
			}
		}
		else
		{
			Texture2D unitImage;
			if (this.guiPanelHelper.TryGetTextureFromIcon(this.unitGuiElement, GuiPanel.IconSize.Small, out unitImage))
			{
				this.UnitImage.Image = unitImage;
			}
		}
	}

	private void DisplayClass()
	{
		GuiElement guiElement;
		if (!this.guiPanelHelper.TryGetGuiElement(this.unit.UnitDesign.SubCategory, out guiElement))
		{
			Diagnostics.LogError("Cannot find a GuiElement for the unit design subcategory {0}", new object[]
			{
				this.unit.UnitDesign.SubCategory
			});
			return;
		}
		Texture2D image;
		if (this.guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
		{
			this.ClassImage.Image = image;
		}
		// Class takes the name of whatever texture ClassImage holds, so if the lookup above fails
		// it still carries the earlier image's name.
		this.Class = this.ClassImage.Image.name;
		AgeTooltip ageTooltip = this.ClassImage.AgeTransform.AgeTooltip;
		if (ageTooltip != null)
		{
			ageTooltip.Content = AgeLocalizer.Instance.LocalizeString(guiElement.Description);
		}
	}

	private void DisplayLevel()
	{
		// Both the label and the $UnitLevel placeholder show the display level, which is one more
		// than the stored level.
		this.LevelLabel.Text = this.Level.ToString();
		AgeTooltip ageTooltip = this.LevelLabel.AgeTransform.AgeTooltip;
		if (ageTooltip != null)
		{
			ageTooltip.Content = AgeLocalizer.Instance.LocalizeString("%MarketplaceTradableUnitLevelDescription").Replace("$UnitLevel", this.Level.ToString());
		}
	}

	private void OnInspectCB(UnityEngine.GameObject obj)
	{
		// Heroes open the hero inspection modal, and other units open the unit design modal; both
		// receive the unit and the "readonly" argument.
		TradableHero tradableHero = this.TradableUnit as TradableHero;
		if (tradableHero != null)
		{
			IGuiService guiService = Services.GetService<IGuiService>();
			guiService.Show(typeof(HeroInspectionModalPanel), new object[]
			{
				this.unit,
				"readonly"
			});
		}
		else
		{
			IGuiService guiService = Services.GetService<IGuiService>();
			guiService.Show(typeof(UnitDesignModalPanel), new object[]
			{
				this.unit,
				"readonly"
			});
		}
	}
}
