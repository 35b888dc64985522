/*
 * Drives a marketplace sell panel: the player picks a strategic or luxury resource stock or a
 * booster stock, picks a quantity, and posts a sellout order through the player controller.
 * Selecting a stock, the quantity buttons and the typed quantity all go through the
 * CurrentQuantity setter, which caps the value and sets NeedRefresh. The refresh loop then calls
 * RefreshButtons to enable controls and show the taxed price. Bind must run before the panel is
 * shown, since it fills the filter and sub-panel containers from the category list. The end-turn
 * service subscription, set on game load, keeps the sell button in step with whether orders can be
 * sent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Session;
using UnityEngine;
using System.Text;

using System.Linq;

public class SalablePanel : GuiPlayerControllerPanel 
{
	/// <summary>
	/// Assigned in the inspector; no code here reads it.
	/// </summary>
	public Transform SalableResourceEnumeratorPrefab;
	public FilterTogglesContainer FiltersContainer;
	public FilteredSubPanelsContainer SubPanelsContainer;
	public AgePrimitiveLabel UnitPriceLabel;
	public AgeControlTextField QuantityTextField;
	public AgePrimitiveLabel QuantityLabel;
	public AgeControlButton QuantityMinusButton;
	public AgeControlButton QuantityPlusButton;
	public AgeControlButton SellButton;
	public AgePrimitiveLabel SellButtonPriceLabel;

	private SalableResourceStock selectedResourceStock;
	private SalableBoosterStock selectedBoosterStock;
	private int currentQuantity;
	/// <summary>
	/// Last quantity of at least 1, carried over when another stock is selected so the choice
	/// survives switching. It is reset to 1 on hide.
	/// </summary>
	private int previousQuantity = 1;
	/// <summary>
	/// Cached result of PlayerController.CanSendOrders(). It gates only the sell button, and is
	/// updated on show and on client state changes.
	/// </summary>
	private bool interactionsAllowed = true;
	private IEndTurnService endTurnService;
	private List<StaticString> subCategories = new List<StaticString>();

	private IEndTurnService EndTurnService
	{
		get { return this.endTurnService; }
		// Detaches the handler from the old service before swapping, so assigning null on unload
		// leaves no subscription behind.
		set
		{
			if (this.endTurnService != null)
			{
				this.endTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
			}
			this.endTurnService = value;
			if (this.endTurnService != null)
			{
				this.endTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
			}
		}
	}

	private SalableResourceStock SelectedResourceStock
	{
		get { return this.selectedResourceStock; }
		// A resource and a booster are never both selected: choosing one clears the other.
		// Clearing the other runs its null branch, which sets CurrentQuantity to 0 while this
		// field is already set. That drives previousQuantity to 1, so a switch from a booster
		// starts at quantity 1.
		set
		{
			this.selectedResourceStock = value;
			if (this.selectedResourceStock != null)
			{
				if (this.SelectedBoosterStock != null)
				{
					this.SelectedBoosterStock = null;
				}
				this.UnitPriceLabel.Text = this.GetFormattedPrice(this.selectedResourceStock.ResourceDefinition, 1);
				// Example: previousQuantity 4 and a stock of 2 give a quantity of 2, which then
				// becomes the new previousQuantity.
				this.CurrentQuantity = Mathf.Min(this.selectedResourceStock.Quantity, this.previousQuantity);
			}
			else
			{
				this.UnitPriceLabel.Text = string.Empty;
				this.CurrentQuantity = 0;
			}
		}
	}

	private SalableBoosterStock SelectedBoosterStock
	{
		get { return this.selectedBoosterStock; }
		// Mirror of SelectedResourceStock. Assigning null does not recurse, so the mutual clearing
		// stops after one step.
		set
		{
			this.selectedBoosterStock = value;
			if (this.selectedBoosterStock != null)
			{
				if (this.SelectedResourceStock != null)
				{
					this.SelectedResourceStock = null;
				}
				this.UnitPriceLabel.Text = this.GetFormattedPrice(this.selectedBoosterStock.BoosterDefinition, 1);
				this.CurrentQuantity = Mathf.Min(this.selectedBoosterStock.Quantity, this.previousQuantity);
			}
			else
			{
				this.UnitPriceLabel.Text = string.Empty;
				this.CurrentQuantity = 0;
			}
		}
	}

	private int CurrentQuantity
	{
		get
		{
			return this.currentQuantity;
		}
		set
		{
			// With nothing selected, the value is stored unclamped, which is how 0 is shown after
			// a deselect or a sale.
			if (this.SelectedResourceStock == null && this.SelectedBoosterStock == null)
			{
				this.currentQuantity = value;
				this.QuantityLabel.Text = this.currentQuantity.ToString();
				this.NeedRefresh = true;
				return;
			}
			// Caps at the stock, then at 10, and remembers at least 1. Examples: value 12 with
			// stock 7 gives 7. Value 15 with stock 25 gives 10. Value 0 gives 0 but leaves
			// previousQuantity at 1.
			if (this.SelectedBoosterStock != null)
				this.currentQuantity = Mathf.Min(value, this.SelectedBoosterStock.Quantity);
			else if (this.SelectedResourceStock != null)
				this.currentQuantity = Mathf.Min(value, this.SelectedResourceStock.Quantity);

			this.currentQuantity = Mathf.Min(this.currentQuantity, 10);
			this.previousQuantity = Mathf.Max(this.currentQuantity, 1);
			this.QuantityLabel.Text = this.currentQuantity.ToString();
			this.NeedRefresh = true;
		}
	}

	/// <summary>
	/// Categories must be rebuilt before both containers are filled, since both take the same list.
	/// Each SalablesListPanel sub-panel is bound to the same empire.
	/// </summary>
	public override void Bind(Empire empire)
	{
		base.Bind(empire);

		this.RetrieveSubCategories();

		this.FiltersContainer.SetContent(this.subCategories, "Marketplace", this.gameObject);
		this.SubPanelsContainer.SetContent(this.subCategories, this.gameObject);

		for (int i = 0; i < this.SubPanelsContainer.SubPanels.Count; i++)
		{
			SalablesListPanel salablesListPanel = this.SubPanelsContainer.SubPanels[i] as SalablesListPanel;
			if (salablesListPanel != null)
			{
				salablesListPanel.Bind(this.Empire);
			}
		}
		// Turns on the first enabled filter toggle and routes it through the container, so one
		// category is active right after binding.
		var filterToggle = this.FiltersContainer.FilterToggles.FirstOrDefault(toggle => toggle.AgeTransform.Enable == true);
		if (filterToggle != null)
		{
			filterToggle.Toggle.State = true;
			this.FiltersContainer.OnToggleFilter(filterToggle);
		}
		if (base.IsVisible)
		{
			this.NeedRefresh = true;
		}
	}

	/// <summary>
	/// Returns early if never bound. Otherwise it unbinds the sub-panels before the containers are
	/// emptied, then clears the category list.
	/// </summary>
	public override void Unbind()
	{
		if (this.Empire == null)
		{
			return;
		}
		for (int i = 0; i < this.SubPanelsContainer.SubPanels.Count; i++)
		{
			SalablesListPanel salablesListPanel = this.SubPanelsContainer.SubPanels[i] as SalablesListPanel;
			if (salablesListPanel != null)
			{
				salablesListPanel.Unbind();
			}
		}
		this.SubPanelsContainer.UnsetContent();
		this.FiltersContainer.UnsetContent();
		this.subCategories.Clear();
		base.Unbind();
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		this.RefreshButtons();
	}

	public void OnToggleFilter(FilterToggle selectedFilter)
	{
		this.NeedRefresh = true;
	}

	/// <summary>
	/// Receives both selection and deselection: a toggle whose state is off clears the selection.
	/// OnToggleResourceStockOff passes null for the same effect.
	/// </summary>
	public void OnToggleResourceStock(SalableResourceStock salableResourceStock)
	{
		if (salableResourceStock != null && salableResourceStock.SelectionToggle.State)
		{
			this.SelectedResourceStock = salableResourceStock;
		}
		else
		{
			this.SelectedResourceStock = null;
		}
		this.NeedRefresh = true;
	}

	public void OnToggleResourceStockOff()
	{
		this.OnToggleResourceStock(null);
	}

	public void OnToggleBoosterStock(SalableBoosterStock salableBoosterStock)
	{
		if (salableBoosterStock != null && salableBoosterStock.SelectionToggle.State)
		{
			this.SelectedBoosterStock = salableBoosterStock;
		}
		else
		{
			this.SelectedBoosterStock = null;
		}
		this.NeedRefresh = true;
	}

	public void OnToggleBoosterStockOff()
	{
		this.OnToggleBoosterStock(null);
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// Without a player controller nothing can be sold, so the panel hides itself at once.
		if (this.PlayerController == null)
		{
			this.Hide(true);
			yield break;
		}
		this.interactionsAllowed = this.PlayerController.CanSendOrders();
		// Opening always starts with no stock selected; this also clears a selected booster
		// through the setter chain.
		this.SelectedResourceStock = null;
		// Falls back to the first category ("Strategic") when no filter is active.
		if (StaticString.IsNullOrEmpty(this.FiltersContainer.SelectedCategory) && this.subCategories.Count > 0)
		{
			this.FiltersContainer.SelectCategory(this.subCategories[0]);
		}
		this.NeedRefresh = true;
		yield break;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		// Forgets the remembered quantity and clears the category, so the next show starts fresh.
		this.previousQuantity = 1;
		this.NeedRefresh = false;
		this.FiltersContainer.SelectCategory(null);
		yield return base.OnHide(instant);
		yield break;
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.UseRefreshLoop = true;
		// Limits what can be typed into the quantity field to the localized set of number
		// characters.
		this.QuantityTextField.ValidChars = AgeLocalizer.Instance.LocalizeString("%NumbersValidChars");
		yield break;
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.EndTurnService = Services.GetService<IEndTurnService>();
		yield break;
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.Hide(true);
		this.EndTurnService = null;
		base.OnUnloadGame(game);
	}

	/// <summary>
	/// Acts only while visible and only when the ability to send orders changes. Losing it
	/// refreshes the buttons and closes an open message panel.
	/// </summary>
	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		if (base.IsVisible && this.PlayerController != null)
		{
			bool canSendOrders = this.PlayerController.CanSendOrders();
			if (this.interactionsAllowed != canSendOrders)
			{
				this.interactionsAllowed = canSendOrders;
				this.RefreshButtons();
				if (!this.interactionsAllowed && MessagePanel.Instance.IsVisible)
				{
					MessagePanel.Instance.Hide(false);
				}
			}
		}
	}

	/// <summary>
	/// Fixed list of three categories. Its order matters, because OnShow selects the first entry.
	/// </summary>
	private void RetrieveSubCategories()
	{
		this.subCategories.Clear();
		this.subCategories.Add(new StaticString("Strategic"));
		this.subCategories.Add(new StaticString("Luxury"));
		this.subCategories.Add(new StaticString("Booster"));
	}

	private void OnChangeQuantityCB(GameObject obj)
	{
		this.CheckQuantityValidity();
	}

	/// <summary>
	/// Empties the input when the field gains focus, so the player types a fresh number.
	/// </summary>
	private void OnQuantityFocusCB(GameObject obj)
	{
		this.QuantityTextField.ReplaceInputText(string.Empty);
	}

	/// <summary>
	/// Commits the typed quantity when focus leaves, then resets the label tint that the validity
	/// check may have turned red.
	/// </summary>
	private void OnQuantityFocusLostCB(GameObject obj)
	{
		if (this.SelectedResourceStock == null && this.SelectedBoosterStock != null)
		{
			return;
		}
		this.ChangeQuantityIfValid();
		this.QuantityLabel.TintColor = Color.white;
	}

	private void OnValidateQuantityCB(GameObject obj)
	{
		// Enter clears keyboard focus from the quantity field.
		AgeManager.Instance.FocusedControl = null;
	}

	/// <summary>
	/// Clamps the raw text first, then validates. A valid number is floored into CurrentQuantity.
	/// Otherwise the field text is restored from the current quantity.
	/// </summary>
	private void ChangeQuantityIfValid()
	{
		this.ClampEnteredQuantity();
		if (this.CheckQuantityValidity())
		{
			float enteredQuantity;
			float.TryParse(this.QuantityLabel.Text, out enteredQuantity);
			this.CurrentQuantity = Mathf.FloorToInt(enteredQuantity);
			return;
		}
		this.QuantityTextField.ReplaceInputText(GuiFormater.FormatGui(this.CurrentQuantity));
	}

	/// <summary>
	/// Rewrites the typed text into range without setting CurrentQuantity. Example: with a stock of
	/// 6, typing 9 becomes "6" and typing 0.5 becomes "1". Text that does not parse is replaced by
	/// the current quantity.
	/// </summary>
	private void ClampEnteredQuantity()
	{
		float enteredQuantity;
		bool isNumber = float.TryParse(this.QuantityTextField.AgePrimitiveLabel.Text, out enteredQuantity);
		if (!isNumber)
		{
			this.QuantityTextField.ReplaceInputText(GuiFormater.FormatGui(this.CurrentQuantity));
			return;
		}
		if (this.SelectedResourceStock != null)
		{
			if (enteredQuantity <= 1f)
			{
				Diagnostics.Assert(this.SelectedResourceStock.Quantity >= 1f);
				this.QuantityTextField.ReplaceInputText("1");
				return;
			}
			if (enteredQuantity > this.SelectedResourceStock.Quantity)
			{
				this.QuantityTextField.ReplaceInputText(Mathf.FloorToInt(this.SelectedResourceStock.Quantity).ToString());
				return;
			}
		}
		else if (this.SelectedBoosterStock != null)
		{
			if (enteredQuantity <= 1f)
			{
				Diagnostics.Assert(this.SelectedBoosterStock.Quantity >= 1f);
				this.QuantityTextField.ReplaceInputText("1");
				return;
			}
			if (enteredQuantity > this.SelectedBoosterStock.Quantity)
			{
				this.QuantityTextField.ReplaceInputText(Mathf.FloorToInt(this.SelectedBoosterStock.Quantity).ToString());
			}
		}
	}

	/// <summary>
	/// Checks run in order: blank, not a number, below 1, above stock, above the limit of 10. Each
	/// failure leaves the label red and puts the matching localized key in the tooltip. Only a full
	/// pass restores white and clears the tooltip. Nothing is valid without a selected resource
	/// stock.
	/// </summary>
	private bool CheckQuantityValidity()
	{
		if (this.SelectedResourceStock == null)
		{
			return false;
		}
		float enteredQuantity;
		bool isNumber = float.TryParse(this.QuantityLabel.Text, out enteredQuantity);
		this.QuantityLabel.TintColor = Color.red;
		if (this.QuantityLabel.Text.Trim().Length == 0)
		{
			this.QuantityTextField.AgeTransform.AgeTooltip.Content = "%MarketplaceQuantityCannotBeEmpty";
			return false;
		}
		if (!isNumber)
		{
			this.QuantityTextField.AgeTransform.AgeTooltip.Content = "%MarketplaceQuantityContainsInvalidChars";
			return false;
		}
		if ((this.SelectedResourceStock != null && enteredQuantity < 1f) || (this.SelectedBoosterStock != null && enteredQuantity < 1f))
		{
			this.QuantityTextField.AgeTransform.AgeTooltip.Content = "%MarketplaceQuantityCannotBeEmpty";
			return false;
		}
		if ((this.SelectedResourceStock != null && enteredQuantity > this.SelectedResourceStock.Quantity) || (this.SelectedBoosterStock != null && enteredQuantity > this.SelectedBoosterStock.Quantity))
		{
			this.QuantityTextField.AgeTransform.AgeTooltip.Content = "%MarketplaceQuantityHigherThanStock";
			return false;
		}
		if ((this.SelectedResourceStock != null && enteredQuantity > 10f) || (this.SelectedBoosterStock != null && enteredQuantity > 10f))
		{
			this.QuantityTextField.AgeTransform.AgeTooltip.Content = string.Format(AgeLocalizer.Instance.LocalizeString("%MarketplaceSellQuantityPlusHardLimitReachedDescription"), 10);
			return false;
		}
		this.QuantityLabel.TintColor = Color.white;
		this.QuantityTextField.AgeTransform.AgeTooltip.Content = null;
		return true;
	}

	/// <summary>
	/// Lower bound of 1 for the button. Example: 1 − 1 = 0, clamped back to 1. The setter still
	/// caps the top.
	/// </summary>
	private void OnQuantityMinusCB(GameObject obj)
	{
		this.CurrentQuantity = (int)Mathf.Clamp(this.CurrentQuantity - 1, 1f, float.PositiveInfinity);
	}

	private void OnQuantityPlusCB(GameObject obj)
	{
		// May ask for more than allowed; the setter caps it at the stock and at 10.
		this.CurrentQuantity++;
	}

	/// <summary>
	/// Sells only with a positive quantity and a selected stock. Otherwise the quantity is reset to
	/// 0.
	/// </summary>
	private void OnSellCB(GameObject obj)
	{
		if (this.CurrentQuantity > 0 && this.SelectedResourceStock != null)
		{
			this.SellResource(this.SelectedResourceStock.ResourceDefinition);
		}
		else if (this.CurrentQuantity > 0 && this.SelectedBoosterStock != null)
		{
			this.SellBooster(this.SelectedBoosterStock.GuiStackedBooster);
		}
		else
		{
			this.CurrentQuantity = 0;
		}
		this.NeedRefresh = true;
	}

	private void SellResource(ResourceDefinition resourceDefinition)
	{
		if (this.PlayerController != null)
		{
			// The order carries the empire index, resource name and current quantity. The panel
			// only posts it, so stock changes arrive through later refreshes.
			OrderSelloutTradableResource order = new OrderSelloutTradableResource(this.PlayerController.Empire.Index, resourceDefinition.Name, this.CurrentQuantity, false);
			this.PlayerController.PostOrder(order);
		}
		this.NeedRefresh = true;
	}

	private void SellBooster(GuiStackedBooster guiStackedBooster)
	{
		if (this.PlayerController != null)
		{
			// Picks the first available vault booster GUIDs for the current quantity, so the order
			// names specific booster instances rather than a count.
			OrderSelloutTradableBooster order = new OrderSelloutTradableBooster(this.PlayerController.Empire.Index, guiStackedBooster.BoosterDefinition.Name, guiStackedBooster.GetFirstAvailableVaultBoostersGuids(this.CurrentQuantity).ToArray());
			this.PlayerController.PostOrder(order);
		}
		// Unlike a resource sale, a booster sale resets the quantity to 0 after posting.
		this.CurrentQuantity = 0;
		this.NeedRefresh = true;
	}

	/// <summary>
	/// The resource branch is checked before the booster branch; with neither valid, or an empty
	/// stock, every control is disabled and the price is cleared.
	/// </summary>
	private void RefreshButtons()
	{
		if (this.SelectedResourceStock != null && this.SelectedResourceStock.ResourceDefinition != null && this.SelectedResourceStock.Quantity > 0)
		{
			this.QuantityTextField.AgeTransform.Enable = true;
			this.QuantityMinusButton.AgeTransform.Enable = (this.CurrentQuantity > 1);
			// The stock cap is tested before the limit of 10. With stock 10 and quantity 10, the
			// tooltip names the stock limit.
			if (this.CurrentQuantity >= this.SelectedResourceStock.Quantity)
			{
				this.QuantityPlusButton.AgeTransform.Enable = false;
				this.QuantityPlusButton.AgeTransform.AgeTooltip.Content = "%MarketplaceSellQuantityPlusTradableQuantityReachedDescription";
			}
			else if (this.CurrentQuantity >= 10)
			{
				this.QuantityPlusButton.AgeTransform.Enable = false;
				this.QuantityPlusButton.AgeTransform.AgeTooltip.Content = string.Format(AgeLocalizer.Instance.LocalizeString("%MarketplaceSellQuantityPlusHardLimitReachedDescription"), 10);
			}
			else
			{
				this.QuantityPlusButton.AgeTransform.Enable = true;
				this.QuantityPlusButton.AgeTransform.AgeTooltip.Content = "%MarketplaceSellQuantityPlusDescription";
			}
			// Enabled only while orders can be sent; the quantity controls stay usable either way.
			this.SellButton.AgeTransform.Enable = this.interactionsAllowed;
			string formattedPrice = this.GetFormattedPrice(this.SelectedResourceStock.ResourceDefinition, this.CurrentQuantity);
			this.SellButtonPriceLabel.Text = formattedPrice;
			AgeTooltip ageTooltip = this.SellButton.AgeTransform.AgeTooltip;
			if (ageTooltip != null)
			{
				// Fills the $Quantity, $TradableName and $Price placeholders, then passes the text
				// through AgeUtils.CleanLine before setting it as the tooltip.
				string tooltipText = AgeLocalizer.Instance.LocalizeString("%MarketplaceSellDescription").Replace("$Quantity", this.CurrentQuantity.ToString()).Replace("$TradableName", this.SelectedResourceStock.LocalizedResourceName).Replace("$Price", formattedPrice);
				StringBuilder stringBuilder = new StringBuilder();
				AgeUtils.CleanLine(tooltipText, ref stringBuilder);
				ageTooltip.Content = stringBuilder.ToString();
				return;
			}
		}
		else if (this.SelectedBoosterStock != null && this.SelectedBoosterStock.BoosterDefinition != null && this.SelectedBoosterStock.Quantity > 0)
		{
			this.QuantityTextField.AgeTransform.Enable = true;
			// Same rules as the resource branch, using the booster stock's quantity and name.
			this.QuantityMinusButton.AgeTransform.Enable = (this.CurrentQuantity > 1);
			if (this.CurrentQuantity >= this.SelectedBoosterStock.Quantity)
			{
				this.QuantityPlusButton.AgeTransform.Enable = false;
				this.QuantityPlusButton.AgeTransform.AgeTooltip.Content = "%MarketplaceSellQuantityPlusTradableQuantityReachedDescription";
			}
			else if (this.CurrentQuantity >= 10)
			{
				this.QuantityPlusButton.AgeTransform.Enable = false;
				this.QuantityPlusButton.AgeTransform.AgeTooltip.Content = string.Format(AgeLocalizer.Instance.LocalizeString("%MarketplaceSellQuantityPlusHardLimitReachedDescription"), 10);
			}
			else
			{
				this.QuantityPlusButton.AgeTransform.Enable = true;
				this.QuantityPlusButton.AgeTransform.AgeTooltip.Content = "%MarketplaceSellQuantityPlusDescription";
			}
			this.SellButton.AgeTransform.Enable = this.interactionsAllowed;
			string formattedPrice = this.GetFormattedPrice(this.SelectedBoosterStock.BoosterDefinition, this.CurrentQuantity);
			this.SellButtonPriceLabel.Text = formattedPrice;
			AgeTooltip ageTooltip = this.SellButton.AgeTransform.AgeTooltip;
			if (ageTooltip != null)
			{
				string tooltipText = AgeLocalizer.Instance.LocalizeString("%MarketplaceSellDescription").Replace("$Quantity", this.CurrentQuantity.ToString()).Replace("$TradableName", this.SelectedBoosterStock.LocalizedName).Replace("$Price", formattedPrice);
				StringBuilder stringBuilder = new StringBuilder();
				AgeUtils.CleanLine(tooltipText, ref stringBuilder);
				ageTooltip.Content = stringBuilder.ToString();
				return;
			}
		}
		else
		{
			this.QuantityTextField.AgeTransform.Enable = false;
			this.QuantityMinusButton.AgeTransform.Enable = false;
			this.QuantityPlusButton.AgeTransform.Enable = false;
			this.SellButton.AgeTransform.Enable = false;
			this.SellButtonPriceLabel.Text = string.Empty;
			AgeTooltip ageTooltip = this.SellButton.AgeTransform.AgeTooltip;
			if (ageTooltip != null)
			{
				ageTooltip.Content = null;
			}
		}
	}

	/// <summary>
	/// Asks TradableResource for the sellout price of this quantity with sales taxes, and formats
	/// it as a single EmpireMoney cost for this empire.
	/// </summary>
	private string GetFormattedPrice(ResourceDefinition resourceDefinition, int quantity)
	{
		float priceWithSalesTaxes = TradableResource.GetPriceWithSalesTaxes(resourceDefinition.Name, TradableTransactionType.Sellout, this.Empire, quantity);
		return GuiFormater.FormatCost(this.Empire, new ConstructionCost[]
		{
			new ConstructionCost(DepartmentOfTheTreasury.Resources.EmpireMoney, priceWithSalesTaxes, true, false)
		}, true, 1, null);
	}

	/// <summary>
	/// Booster twin of the resource overload, using TradableBooster's taxed sellout price.
	/// </summary>
	private string GetFormattedPrice(BoosterDefinition boosterDefinition, int quantity)
	{
		float priceWithSalesTaxes = TradableBooster.GetPriceWithSalesTaxes(boosterDefinition.Name, TradableTransactionType.Sellout, this.Empire, quantity);
		return GuiFormater.FormatCost(this.Empire, new ConstructionCost[]
		{
			new ConstructionCost(DepartmentOfTheTreasury.Resources.EmpireMoney, priceWithSalesTaxes, true, false)
		}, true, 1, null);
	}
}
