/*
 * Shows one booster offered on the marketplace as a row in a tradables list. Bind resolves the
 * booster's BoosterDefinition from its database by name and wraps it in a GuiStackedBooster.
 * RefreshContent reads the name, icon, quantity and prices from those objects and fills the labels
 * and tooltip, and Unbind clears them again. When a lookup in Bind fails, the row is hidden and
 * the stacked booster is not built, so RefreshContent logs a warning and leaves the row as it was.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;

public class TradableBoosterLine : TradableLine
{
	public TradableBooster TradableBooster { get; private set; }

	public int Quantity { get; private set; }

	public AgePrimitiveImage BoosterImage;

	public AgePrimitiveImage BoosterIcon;

	public AgePrimitiveLabel NameLabel;

	public AgePrimitiveLabel QuantityLabel;

	private GuiStackedBooster guiStackedBooster;

	private BoosterDefinition boosterDefinition;

	public override Tradable Tradable
	{
		get
		{
			return this.TradableBooster;
		}
	}

	public override void Bind(ITradable tradable, Empire empire, TradablesListPanel parent)
	{
		base.Bind(tradable, empire, parent);
		this.TradableBooster = (tradable as TradableBooster);
		// The as-cast yields null when the bound tradable is of another kind; the assert reports
		// that case with the tradable's category name.
		Diagnostics.Assert(this.TradableBooster != null, "Trying to bind a {0} tradable to a TradableBoosterLine", new object[]
		{
			tradable.TradableCategoryDefinition.Name
		});
		if (this.TradableBooster.BoosterDefinitionName == null)
		{
			Diagnostics.LogError("The TradableBooster of type {0} doesn't have a BoosterDefinitionName", new object[]
			{
				this.TradableBooster.TradableCategoryDefinition.Name
			});
			// Hiding the row and returning here skips building guiStackedBooster, which
			// RefreshContent checks before drawing anything.
			this.AgeTransform.Visible = false;
			return;
		}
		IDatabase<BoosterDefinition> database = Databases.GetDatabase<BoosterDefinition>(false);
		// TryGetValue writes its result straight into the boosterDefinition field that
		// RefreshContent tests.
		if (!database.TryGetValue(this.TradableBooster.BoosterDefinitionName, out this.boosterDefinition))
		{
			Diagnostics.LogError("Cannot find the BoosterDefinition for the booster {0}", new object[]
			{
				this.TradableBooster.BoosterDefinitionName
			});
			this.AgeTransform.Visible = false;
			return;
		}
		// The stacked booster supplies the localized name, icon texture, tint color and definition
		// used by RefreshContent and the tooltip.
		this.guiStackedBooster = new GuiStackedBooster(this.boosterDefinition);
	}

	public override void Unbind()
	{
		this.boosterDefinition = null;
		this.TradableBooster = null;
		this.guiStackedBooster = null;
		AgeTooltip ageTooltip = this.AgeTransform.AgeTooltip;
		if (ageTooltip != null)
		{
			// ClientData held the stacked booster set by RefreshContent; clearing it drops that
			// reference along with the others.
			ageTooltip.ClientData = null;
		}
		base.Unbind();
	}

	public override void RefreshContent()
	{
		// Refresh is also skipped when the empire carries FactionTraitReplicants1 and the
		// definition name contains "Science", or FactionTraitBrokenLords2 and it contains "Food";
		// both are plain substring tests on the name.
		bool isUnusableScienceBooster = this.boosterDefinition != null && this.empire.SimulationObject.Tags.Contains(FactionTrait.FactionTraitReplicants1) && this.boosterDefinition.Name.ToString().Contains("Science");
		bool isUnusableFoodBooster = this.boosterDefinition != null && this.empire.SimulationObject.Tags.Contains(FactionTrait.FactionTraitBrokenLords2) && this.boosterDefinition.Name.ToString().Contains("Food");
		if (this.boosterDefinition == null || this.guiStackedBooster == null || isUnusableScienceBooster || isUnusableFoodBooster)
		{
			Diagnostics.LogWarning("Skipping refresh of {0} as it doesn't look consistent", new object[]
			{
				this.TradableBooster.ToString()
			});
			return;
		}
		base.RefreshContent();
		this.LocalizedName = this.guiStackedBooster.LocalizedName;
		// The cast drops any fraction, so a quantity of 2.7 is kept as 2.
		this.Quantity = (int)this.TradableBooster.Quantity;
		this.Price = this.TradableBooster.GetPriceWithSalesTaxes(0, this.empire, 1f);
		// PriceLevel is the taxed price minus the taxed buyout reference price: a price of 120
		// against a reference of 100 gives 20, while a price of 90 gives -10.
		this.PriceLevel = this.Price - this.TradableBooster.GetReferencePriceWithSalesTaxes(TradableTransactionType.Buyout, this.empire);
		this.BoosterImage.Image = this.guiStackedBooster.IconTexture;
		this.BoosterImage.TintColor = this.guiStackedBooster.IconColor;
		// Boosters show only the large image; the small icon is hidden.
		this.BoosterIcon.AgeTransform.Visible = false;
		this.NameLabel.SetTextTruncated(this.LocalizedName, '.');
		this.DisplayQuantity();
		this.DisplayPrice();
		this.DisplayPriceLevel();
		this.AgeTransform.AgeTooltip.Class = this.guiStackedBooster.BoosterDefinition.TooltipClass;
		this.AgeTransform.AgeTooltip.Content = this.guiStackedBooster.BoosterDefinition.Name;
		this.AgeTransform.AgeTooltip.ClientData = this.guiStackedBooster;
	}

	private void DisplayQuantity()
	{
		// The label formats the raw quantity, while the tooltip's $Quantity placeholder receives
		// the truncated integer Quantity.
		this.QuantityLabel.Text = GuiFormater.FormatGui(this.TradableBooster.Quantity, false, false, false, 0);
		AgeTooltip ageTooltip = this.QuantityLabel.AgeTransform.AgeTooltip;
		if (ageTooltip != null)
		{
			ageTooltip.Content = AgeLocalizer.Instance.LocalizeString("%MarketplaceTradableQuantityDescription").Replace("$Quantity", this.Quantity.ToString());
		}
	}
}
