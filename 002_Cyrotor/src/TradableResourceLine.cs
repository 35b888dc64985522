/*
 * Shows one marketplace resource offer as a row in a tradables list. Bind looks up the resource's
 * ResourceDefinition by name, then looks up the GuiElement registered under the resource's
 * empire-specific name. When any lookup fails, the row is hidden and Bind returns early.
 * RefreshContent needs both objects to be present; it then derives the name, quantity and prices
 * and draws the large image and small tinted icon. It also builds a tooltip, which for luxury
 * resources carries the matching booster definition. Unbind releases the cached references and the
 * tooltip data.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System;
using UnityEngine;

public class TradableResourceLine : TradableLine
{
	public TradableResource TradableResource { get; private set; }

	public int Quantity { get; private set; }

	public AgePrimitiveImage ResourceImage;

	public AgePrimitiveImage ResourceIcon;

	public AgePrimitiveLabel NameLabel;

	public AgePrimitiveLabel QuantityLabel;

	private GuiElement resourceGuiElement;

	private ResourceDefinition resourceDefinition;

	public override Tradable Tradable
	{
		get
		{
			return this.TradableResource;
		}
	}

	public override void Bind(ITradable tradable, Empire empire, TradablesListPanel parent)
	{
		base.Bind(tradable, empire, parent);
		this.TradableResource = (tradable as TradableResource);
		// The as-cast yields null for any other tradable type, and the assert reports that case
		// with the category name.
		Diagnostics.Assert(this.TradableResource != null, "Trying to bind a {0} tradable to a TradableResourceLine", new object[]
		{
			tradable.TradableCategoryDefinition.Name
		});
		if (this.TradableResource.ResourceName == null)
		{
			Diagnostics.LogError("The TradableResource of type {0} doesn't have a ResourceName", new object[]
			{
				this.TradableResource.TradableCategoryDefinition.Name
			});
			this.AgeTransform.Visible = false;
			return;
		}
		IDatabase<ResourceDefinition> database = Databases.GetDatabase<ResourceDefinition>(false);
		// The lookup result goes straight into the resourceDefinition field that RefreshContent
		// checks.
		if (!database.TryGetValue(this.TradableResource.ResourceName, out this.resourceDefinition))
		{
			Diagnostics.LogError("Cannot find the ResourceDefinition for the resource {0}", new object[]
			{
				this.TradableResource.ResourceName
			});
			this.AgeTransform.Visible = false;
			return;
		}
		// The GuiElement key comes from GetName(empire), so the same resource can map to different
		// GuiElements for different empires.
		if (!this.guiPanelHelper.TryGetGuiElement(this.resourceDefinition.GetName(this.empire), out this.resourceGuiElement))
		{
			Diagnostics.LogError("Cannot find a GuiElement for the resource {0}", new object[]
			{
				this.resourceDefinition.GetName(this.empire)
			});
			this.AgeTransform.Visible = false;
			return;
		}
	}

	public override void Unbind()
	{
		this.resourceGuiElement = null;
		this.resourceDefinition = null;
		this.TradableResource = null;
		AgeTooltip ageTooltip = this.AgeTransform.AgeTooltip;
		if (ageTooltip != null)
		{
			// ClientData held the ResourceTooltipData built in RefreshContent.
			ageTooltip.ClientData = null;
		}
		base.Unbind();
	}

	public override void RefreshContent()
	{
		// The checks here repeat Bind's failure cases, so a row whose Bind stopped early is left
		// untouched. StaticString.IsNullOrEmpty also rejects an empty name, which Bind's null
		// check lets through.
		if (StaticString.IsNullOrEmpty(this.TradableResource.ResourceName) || this.resourceDefinition == null || this.resourceGuiElement == null)
		{
			Diagnostics.LogWarning("Skipping refresh of {0} as it doesn't look consistent", new object[]
			{
				this.TradableResource.ToString()
			});
			return;
		}
		base.RefreshContent();
		// The display name is the localized Title of the resource's GuiElement, not the definition
		// name.
		this.LocalizedName = AgeLocalizer.Instance.LocalizeString(this.resourceGuiElement.Title);
		// The cast drops any fraction of the tradable quantity; the label in DisplayQuantity still
		// formats the raw value.
		this.Quantity = (int)this.TradableResource.Quantity;
		this.Price = this.TradableResource.GetPriceWithSalesTaxes(0, this.empire, 1f);
		// PriceLevel is the taxed price minus the taxed buyout reference price: 120 against a
		// reference of 100 gives 20.
		this.PriceLevel = this.Price - this.TradableResource.GetReferencePriceWithSalesTaxes(TradableTransactionType.Buyout, this.empire);
		this.DisplayResourceImage();
		this.DisplayResourceIcon();
		this.NameLabel.SetTextTruncated(this.LocalizedName, '.');
		this.DisplayQuantity();
		this.DisplayPrice();
		this.DisplayPriceLevel();
		AgeTooltip ageTooltip = this.AgeTransform.AgeTooltip;
		if (ageTooltip != null)
		{
			ResourceTooltipData resourceTooltipData = new ResourceTooltipData(this.resourceDefinition, this.empire);
			// For luxury resources, the tooltip also gets the booster definition whose key is
			// "Booster" followed by the resource name, so a resource named X pairs with BoosterX.
			if (this.resourceDefinition.ResourceType == ResourceDefinition.Type.Luxury)
			{
				IDatabase<BoosterDefinition> database = Databases.GetDatabase<BoosterDefinition>(false);
				if (database != null)
				{
					resourceTooltipData.Constructible = database.GetValue("Booster" + this.resourceDefinition.Name);
				}
			}
			ageTooltip.Class = resourceTooltipData.TooltipClass;
			// The tooltip content is the raw definition name, and the localized text comes from
			// the tooltip class and its data.
			ageTooltip.Content = (string)this.resourceDefinition.Name;
			ageTooltip.ClientData = resourceTooltipData;
		}
	}

	/// <summary>
	/// Uses the GuiElement's large icon. When no texture is found, it logs an error and
	/// ResourceImage keeps whatever image it had before.
	/// </summary>
	private void DisplayResourceImage()
	{
		Texture2D image;
		if (!this.guiPanelHelper.TryGetTextureFromIcon(this.resourceGuiElement, GuiPanel.IconSize.Large, out image))
		{
			Diagnostics.LogError("Cannot find a texture for the large icon of GuiElement {0}", new object[]
			{
				this.resourceGuiElement.Name
			});
			return;
		}
		this.ResourceImage.Image = image;
	}

	/// <summary>
	/// Sets both the icon image and its tint, so it needs the small texture and also an
	/// ExtendedGuiElement for its Color. If either step fails, it logs an error and leaves the icon
	/// unchanged, even though the texture was already found.
	/// </summary>
	private void DisplayResourceIcon()
	{
		Texture2D image;
		if (!this.guiPanelHelper.TryGetTextureFromIcon(this.resourceGuiElement, GuiPanel.IconSize.Small, out image))
		{
			Diagnostics.LogError("Cannot find a texture for the small icon of GuiElement {0}", new object[]
			{
				this.resourceGuiElement.Name
			});
			return;
		}
		ExtendedGuiElement extendedGuiElement = this.resourceGuiElement as ExtendedGuiElement;
		if (extendedGuiElement == null)
		{
			Diagnostics.LogError("The GuiElement {0} is not an ExtentedGuiElement", new object[]
			{
				this.resourceGuiElement.Name
			});
			return;
		}
		this.ResourceIcon.Image = image;
		this.ResourceIcon.TintColor = extendedGuiElement.Color;
	}

	private void DisplayQuantity()
	{
		this.QuantityLabel.Text = GuiFormater.FormatGui(this.TradableResource.Quantity, false, false, false, 0);
		AgeTooltip ageTooltip = this.QuantityLabel.AgeTransform.AgeTooltip;
		if (ageTooltip != null)
		{
			// The $Quantity placeholder in the localized text receives the truncated integer
			// Quantity.
			ageTooltip.Content = AgeLocalizer.Instance.LocalizeString("%MarketplaceTradableQuantityDescription").Replace("$Quantity", this.Quantity.ToString());
		}
	}
}
