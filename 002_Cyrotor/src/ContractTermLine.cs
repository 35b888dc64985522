/*
 * Drives one row of a diplomatic contract panel: Bind attaches a term and its owning
 * ContractPanel, then fills in the title, icon, cost, an optional quantity editor and an optional
 * third-empire drop list. Typed quantities pass through ClampEnteredQuantity and
 * CheckQuantityValidity before CurrentQuantity stores them. Each accepted quantity change, plus or
 * minus step and empire choice is reported back to the parent panel. The quantity group and the
 * drop list share the name group's width and the selection margin, so each gives or takes space
 * only when its own visibility flips. RefreshContent needs both a bound term and a parent, and
 * Unbind drops the parent and the empire data.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ContractTermLine : MonoBehaviour
{
    /// <summary>
    /// Gap in unscaled pixels added to the quantity group or drop list width. It is multiplied by
    /// AgeUtils.CurrentUpscaleFactor before the name group is resized.
    /// </summary>
    public const float HorizontalMargin = 2f;
    public AgeTransform SelectionGroup;
    public AgeTransform NameGroup;
    public AgePrimitiveImage IconImage;

    public AgePrimitiveLabel TitleLabel;
    public AgeTransform CostGroup;
    public AgePrimitiveLabel CostLabel;
    public AgeTransform QuantityGroup;

    public AgeControlTextField QuantityTextField;
    public AgeControlButton QuantityMinusButton;
    public AgeControlButton QuantityPlusButton;

    public AgeControlDropList ThirdEmpireNameDropList;

    /// <summary>
    /// Empires shown in the drop list, kept in the same order as empireNames and empireDescriptions
    /// so that a drop list index maps straight back to an Empire.
    /// </summary>
    private List<Empire> otherEmpires = new List<Empire>();
    private List<string> empireNames = new List<string>();
    private List<string> empireDescriptions = new List<string>();

    private Empire selectedEmpire;
    /// <summary>
    /// Stays 0 for terms that are not resource or booster exchanges, because the setter discards
    /// any other value.
    /// </summary>
    private float currentQuantity;

    /// <summary>
    /// Set by Bind before anything reads it and cleared by Unbind. The callbacks check it for null
    /// before notifying.
    /// </summary>
    private ContractPanel parent;

    private IGuiPanelHelper guiPanelHelper;
    #region Properties
    public GuiDiplomaticTerm GuiDiplomaticTerm
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets or sets the quantity in the GUI, restricted to Resource Exchange.
    /// </summary>
    public float CurrentQuantity
    {
        get
        {
            return this.currentQuantity;
        }
        set
        {
            // Only exchange terms keep a quantity. Storing it also rewrites the text field and
            // calls RefreshContent, which re-enables the plus and minus buttons against the new
            // value.
            if (this.ContractTerm is DiplomaticTermResourceExchange || this.ContractTerm is DiplomaticTermBoosterExchange)
            {
                this.currentQuantity = value;
                this.QuantityTextField.ReplaceInputText(GuiFormater.FormatGui(this.currentQuantity));
                this.RefreshContent();
            }
            else
            {
                this.currentQuantity = 0.0f;
            }
        }
    }

    /// <summary>
    /// Gets the <see cref="AgeTransform"/> associated with this <see cref="ContractTermLine"/>.
    /// </summary>
    public AgeTransform AgeTransform
    {
        get
        {
            AgeTransform ageTransform = this.GetComponent<AgeTransform>();
            if (ageTransform == null)
            {
                Diagnostics.Assert(ageTransform != null, "The ContractTermLine does not contain a AgeTransform component");
            }

            return ageTransform;
        }
    }

    /// <summary>
    /// Gets the <see cref="DiplomaticTerm"/> bound to this <see cref="ContractTermLine"/>.
    /// </summary>
    public DiplomaticTerm ContractTerm
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets a value indicating whether the <see cref="ContractTermLine"/> term involves and Empire that isn't the Player his Empire.
    /// </summary>
    public bool IsOtherEmpire
    {
        get
        {
            IGameService gameService = Services.GetService<IGameService>();
            IPlayerControllerRepositoryService playerControllerRepository = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();

            // True when the providing empire differs from the active player controller's empire,
            // looked up through the game services on every call.
            return this.ContractTerm.EmpireWhichProvides != playerControllerRepository.ActivePlayerController.Empire;
        }
    }

    /// <summary>
    /// Gets the translated Term name.
    /// </summary>
    public string LocalizedName
    {
        get
        {
            return this.GuiDiplomaticTerm.Title;
        }
    }

    /// <summary>
    /// Gets the selected Dropbox Index.
    /// </summary>
    public int SelectedEmpireIndex
    {
        get
        {
            return this.ThirdEmpireNameDropList.SelectedItem;
        }
    }

    /// <summary>
    /// Gets the selected Empire.
    /// </summary>
    public Empire SelectedEmpire
    {
        get
        {
            return this.selectedEmpire;
        }
    }
    #endregion

    #region public methods
    /// <summary>
    /// Associates a <see cref="DiplomaticTerm"/> with the <see cref="ContractTermLine"/>.
    /// </summary>
    /// <param name="contractTerm">The <see cref="DiplomaticTerm"/> to bind.</param>
    /// <param name="parent">The <see cref="ContractPanel"/> containing the <see cref="ContractTermLine"/>.</param>
    public void Bind(DiplomaticTerm contractTerm, ContractPanel parent)
    {
        this.guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
        this.ContractTerm = contractTerm;
        // The parent has to be set before RefreshQuantity, because the CurrentQuantity setter
        // calls RefreshContent, which reads parent.DiplomaticContract.
        this.parent = parent;

        // The wrapper must exist before RefreshQuantity, which reads its Amount and IsQuantified.
        this.GuiDiplomaticTerm = new GuiDiplomaticTerm(this.ContractTerm);

        this.QuantityTextField.ValidChars = AgeLocalizer.Instance.LocalizeString("%NumbersValidChars");
        this.RefreshQuantity();

        // Runs after the quantity group layout, so for a proposal term the drop list margin
        // replaces the margin just set for the quantity group.
        this.UpdateThirdEmpireDropList();

        if (this.CostGroup.AgeTooltip != null)
        {
            this.CostGroup.AgeTooltip.Class = "DiplomaticTermPriceModifiers";
            this.CostGroup.AgeTooltip.Content = "%NegotiationTermCostDescription";
            this.CostGroup.AgeTooltip.ClientData = this.GuiDiplomaticTerm;
        }
    }

    /// <summary>
    /// Disassociates the current <see cref="DiplomaticTerm"/> from the <see cref="ContractTermLine"/>.
    /// </summary>
    public void Unbind()
    {
        this.selectedEmpire = null;
        this.otherEmpires.Clear();

        if (this.ThirdEmpireNameDropList != null)
        {
            this.ThirdEmpireNameDropList.ItemTable = null;
            this.ThirdEmpireNameDropList.TooltipTable = null;
        }

        if (this.CostGroup.AgeTooltip != null)
        {
            this.CostGroup.AgeTooltip.ClientData = null;
        }

        this.parent = null;
    }

    /// <summary>
    /// Refreshes the contents of the <see cref="ContractTermLine"/>.
    /// </summary>
    public void RefreshContent()
    {
        if (this.ContractTerm == null)
        {
            Diagnostics.LogError("No ContractTerm bound to the ContractTermLine");
            return;
        }

        this.TitleLabel.Text = this.LocalizedName;
        this.StartCoroutine("TruncateTitleAtNextFrame");

        // Validity against the contract is checked only while the contract is Draft or Proposed.
        // In every other state the title stays white and gets the generated tooltip.
        if (this.parent.DiplomaticContract.State == DiplomaticContractState.Draft || this.parent.DiplomaticContract.State == DiplomaticContractState.Proposed)
        {
            if (!this.ContractTerm.CanApply(this.parent.DiplomaticContract))
            {
                this.TitleLabel.TintColor = GuiFormater.ColorDarkRed;
                this.QuantityTextField.AgePrimitiveLabel.TintColor = GuiFormater.ColorDarkRed;
                this.NameGroup.AgeTooltip.Class = "Simple";
                this.NameGroup.AgeTooltip.Content = "%DiplomaticTermInvalidDescription";
                this.NameGroup.AgeTooltip.ClientData = null;
            }
            else
            {
                this.TitleLabel.TintColor = Color.white;
                this.QuantityTextField.AgePrimitiveLabel.TintColor = Color.white;
                this.GuiDiplomaticTerm.GenerateTooltip(this.NameGroup.AgeTooltip);
            }
        }
        else
        {
            this.TitleLabel.TintColor = Color.white;
            this.QuantityTextField.AgePrimitiveLabel.TintColor = Color.white;
            this.GuiDiplomaticTerm.GenerateTooltip(this.NameGroup.AgeTooltip);
        }

        this.IconImage.Image = this.GuiDiplomaticTerm.IconTexture;
        this.IconImage.TintColor = this.GuiDiplomaticTerm.IconColor;

        this.GuiDiplomaticTerm.DisplayCost(this.CostLabel);

        if (this.ContractTerm is DiplomaticTermResourceExchange || this.ContractTerm is DiplomaticTermBoosterExchange)
        {
            // Example: with stock 5 and quantity 5, minus is enabled and plus is disabled, while
            // quantity 1 disables minus. With no stock, both buttons stay disabled.
            if (this.GuiDiplomaticTerm.StockValue > 0)
            {
                this.QuantityMinusButton.AgeTransform.Enable = this.CurrentQuantity > 1;
                this.QuantityPlusButton.AgeTransform.Enable = this.CurrentQuantity < this.GuiDiplomaticTerm.StockValue;
            }
            else
            {
                this.QuantityMinusButton.AgeTransform.Enable = false;
                this.QuantityPlusButton.AgeTransform.Enable = false;
            }
        }
    }

    #endregion

    /// <summary>
    /// Recomputes both layout adjustments with the current upscale factor. Each one resizes only
    /// when its visibility actually changes.
    /// </summary>
    protected void OnApplyHighDefinition(float scale)
    {
        this.UpdateQuantityGroupVisibility();
        this.UpdateThirdEmpireDropList();
    }

    private void OnClickLineCB(GameObject obj)
    {
        this.parent.OnClickContractTermLine(this);
    }

    private void OnChangeQuantityCB(GameObject obj)
    {
        this.CheckQuantityValidity();
    }

    private void OnQuantityFocusCB(GameObject obj)
    {
        // The field is emptied on focus. If focus is lost while it is still empty,
        // ClampEnteredQuantity fails to parse and restores the current quantity.
        this.QuantityTextField.ReplaceInputText(string.Empty);
    }

    private void OnQuantityFocusLostCB(GameObject obj)
    {
        // Before Bind there is no term wrapper, so nothing is committed.
        if (this.GuiDiplomaticTerm == null)
        {
            return;
        }

        this.ChangeQuantityIfValid();

        this.QuantityTextField.AgePrimitiveLabel.TintColor = Color.white;
    }

    private void OnValidateQuantityCB(GameObject obj)
    {
        // Commits nothing itself. The entered text is committed by ChangeQuantityIfValid from
        // OnQuantityFocusLostCB.
        AgeManager.Instance.FocusedControl = null;
    }

    private void ChangeQuantityIfValid()
    {
        // Clamping rewrites the text first, so out-of-range numbers become valid before the check.
        // For example, 0.5 becomes "1", and 20 against a stock of 12.7 becomes "12".
        this.ClampEnteredQuantity();

        if (this.CheckQuantityValidity())
        {
            float quantity;
            // The text has just passed the check, so the parse result is used as is. The setter
            // then refreshes the row, and the parent is told of the change.
            float.TryParse(this.QuantityTextField.AgePrimitiveLabel.Text, out quantity);

            this.CurrentQuantity = quantity;

            if (this.parent != null)
            {
                this.parent.OnChangeContractTermLineQuantity(this);
            }
        }
        else
        {
            // Puts the last accepted quantity back into the field when the check fails.
            this.QuantityTextField.ReplaceInputText(GuiFormater.FormatGui(this.CurrentQuantity));
        }
    }

    private void ClampEnteredQuantity()
    {
        float valueEntered;
        bool converted = float.TryParse(this.QuantityTextField.AgePrimitiveLabel.Text, out valueEntered);

        if (!converted)
        {
            this.QuantityTextField.ReplaceInputText(GuiFormater.FormatGui(this.CurrentQuantity));
        }
        else
        {
            // Values below 1 are raised to 1, which assumes the stock is at least 1.
            if (valueEntered < 1)
            {
                Diagnostics.Assert(this.GuiDiplomaticTerm.StockValue >= 1);
                this.QuantityTextField.ReplaceInputText("1");
            }
            else if (valueEntered > this.GuiDiplomaticTerm.StockValue)
            {
                this.QuantityTextField.ReplaceInputText(Mathf.FloorToInt(this.GuiDiplomaticTerm.StockValue).ToString());
            }
        }
    }

    private bool CheckQuantityValidity()
    {
        if (this.GuiDiplomaticTerm == null)
        {
            return false;
        }

        float quantity;
        bool converted = float.TryParse(this.QuantityTextField.AgePrimitiveLabel.Text, out quantity);

        // The label is set red up front and turned white only once every check passes. Each early
        // return therefore leaves the field marked, with a tooltip giving the reason.
        this.QuantityTextField.AgePrimitiveLabel.TintColor = Color.red;

        // Empty text is tested before the parse result, so blank input gets the empty message
        // rather than the invalid-characters one. Values below 1 reuse the same message.
        if (this.QuantityTextField.AgePrimitiveLabel.Text.Trim().Length == 0)
        {
            this.QuantityTextField.AgeTransform.AgeTooltip.Content = "%NegotiationQuantityCannotBeEmpty";
            return false;
        }

        if (!converted)
        {
            this.QuantityTextField.AgeTransform.AgeTooltip.Content = "%NegotiationQuantityContainsInvalidChars";
            return false;
        }

        if (quantity < 1)
        {
            this.QuantityTextField.AgeTransform.AgeTooltip.Content = "%NegotiationQuantityCannotBeEmpty";
            return false;
        }

        if (quantity > this.GuiDiplomaticTerm.StockValue)
        {
            this.QuantityTextField.AgeTransform.AgeTooltip.Content = "%NegotiationQuantityHigherThanStock";
            return false;
        }
        else
        {
            this.QuantityTextField.AgePrimitiveLabel.TintColor = Color.white;
        }

        // Clearing the tooltip content removes the last error message once the input is valid.
        this.QuantityTextField.AgeTransform.AgeTooltip.Content = null;

        return true;
    }

    private void OnQuantityMinusCB(GameObject obj)
    {
        // No bounds check is made here. RefreshContent disables minus at 1 and plus at the stock
        // value, which keeps steps within range.
        this.CurrentQuantity -= 1;

        if (this.parent != null)
        {
            this.parent.OnChangeContractTermLineQuantity(this);
        }
    }

    private void OnQuantityPlusCB(GameObject obj)
    {
        this.CurrentQuantity += 1;

        if (this.parent != null)
        {
            this.parent.OnChangeContractTermLineQuantity(this);
        }
    }

    private void OnChooseOtherEmpireCB(GameObject obj)
    {
        this.selectedEmpire = null;

        if (this.ThirdEmpireNameDropList != null)
        {
            // The drop list index is used directly on otherEmpires, relying on AddEmpire having
            // filled the item table in the same order the empires were stored.
            this.selectedEmpire = this.otherEmpires[this.ThirdEmpireNameDropList.SelectedItem];
        }

        if (this.parent != null)
        {
            this.parent.OnChangeContractTermLineThirdEmpire(this);
        }

        // The cost is shown again after the parent has been told of the new empire.
        this.GuiDiplomaticTerm.DisplayCost(this.CostLabel);
    }

    private void RefreshQuantity()
    {
        this.CurrentQuantity = this.GuiDiplomaticTerm.Amount;
        this.UpdateQuantityGroupVisibility();
    }

    private void UpdateQuantityGroupVisibility()
    {
        // Example: a 40 pixel group at upscale factor 1.5 gives 40 + 2 * 1.5 = 43 pixels, taken
        // from or given back to the name group.
        float quantityGroupWidthWithMargin = this.QuantityGroup.Width + HorizontalMargin * AgeUtils.CurrentUpscaleFactor();
        // Acts only when IsQuantified disagrees with the current visibility, so repeated calls
        // from OnApplyHighDefinition do not resize twice.
        if (this.GuiDiplomaticTerm.IsQuantified && !this.QuantityGroup.Visible)
        {
            this.QuantityGroup.Visible = true;
            this.SelectionGroup.PixelMarginRight = quantityGroupWidthWithMargin;
            this.NameGroup.Width -= quantityGroupWidthWithMargin;
        }
        else if (!this.GuiDiplomaticTerm.IsQuantified && this.QuantityGroup.Visible)
        {
            this.QuantityGroup.Visible = false;
            this.SelectionGroup.PixelMarginRight = 0;
            this.NameGroup.Width += quantityGroupWidthWithMargin;
        }
    }

    private IEnumerator TruncateTitleAtNextFrame()
    {
        // Yielding null waits one frame before the title is truncated with '.'. RefreshContent
        // sets the full name first.
        yield return null;
        this.TitleLabel.SetTextTruncated(this.LocalizedName, '.');
    }

    private void UpdateThirdEmpireDropList()
    {
        if (this.ThirdEmpireNameDropList == null)
        {
            return;
        }

        // Without a parent contract there is nothing to list, so the method returns without
        // touching the layout.
        if (this.parent == null || this.parent.DiplomaticContract == null)
        {
            return;
        }

        float dropListWidthWithMargin = this.ThirdEmpireNameDropList.AgeTransform.Width + HorizontalMargin * AgeUtils.CurrentUpscaleFactor();

        if (this.ContractTerm is DiplomaticTermProposal)
        {
            DiplomaticTermProposal diplomaticTermProposal = this.ContractTerm as DiplomaticTermProposal;
            IDiplomaticContract contract = this.parent.DiplomaticContract;

            this.empireDescriptions.Clear();
            this.empireNames.Clear();
            this.otherEmpires.Clear();
            int selectedIndex = 0;

            // In a draft, the list holds every empire TryGetValidEmpires returns and preselects
            // the one whose Index matches ChosenEmpireIndex, falling back to the first. In later
            // states it shows only the chosen empire.
            if (this.parent.DiplomaticContract.State == DiplomaticContractState.Draft)
            {
                if (diplomaticTermProposal.TryGetValidEmpires(contract, ref this.otherEmpires))
                {
                    for (int i = 0; i < this.otherEmpires.Count; i++)
                    {
                        if (this.otherEmpires[i].Index == diplomaticTermProposal.ChosenEmpireIndex)
                        {
                            selectedIndex = i;
                        }

                        this.AddEmpire(this.otherEmpires[i]);
                    }
                }
            }
            else
            {
                this.selectedEmpire = diplomaticTermProposal.ChosenEmpire;
                this.AddEmpire(this.selectedEmpire);
            }

            this.ThirdEmpireNameDropList.ItemTable = this.empireNames.ToArray();
            this.ThirdEmpireNameDropList.TooltipTable = this.empireDescriptions.ToArray();
            bool dropListWasVisible = this.ThirdEmpireNameDropList.AgeTransform.Visible;
            this.ThirdEmpireNameDropList.AgeTransform.Visible = true;
            // The choice is editable only while the contract is in Negotiation.
            this.ThirdEmpireNameDropList.ReadOnly = !(this.parent.DiplomaticContract.State == DiplomaticContractState.Negotiation);
            this.ThirdEmpireNameDropList.SelectedItem = selectedIndex;

            // The drop list width is only taken away when the list was hidden before, so running
            // this again, including from OnApplyHighDefinition, does not shrink the name group twice.
            this.SelectionGroup.PixelMarginRight = dropListWidthWithMargin;
            if (!dropListWasVisible)
            {
                this.NameGroup.Width -= dropListWidthWithMargin;
            }
        }
        else
        {
            // The width is given back when the list was visible; the margin is only cleared when no
            // quantity group needs the space.
            if (this.ThirdEmpireNameDropList.AgeTransform.Visible)
            {
                if (!this.GuiDiplomaticTerm.IsQuantified)
                {
                    this.SelectionGroup.PixelMarginRight = 0;
                }

                this.NameGroup.Width += dropListWidthWithMargin;
            }

            this.ThirdEmpireNameDropList.ItemTable = null;
            this.ThirdEmpireNameDropList.TooltipTable = null;
            this.ThirdEmpireNameDropList.AgeTransform.Visible = false;
        }
    }

    private void AddEmpire(Empire empire)
    {
        string empireColorKey;
        // Both the name and the tooltip strings are wrapped between the empire colour key and
        // "#REVERT#".
        AgeUtils.ColorToHexaKey(empire.Color, out empireColorKey);
        string empireEmblemKey = string.Empty;
        GuiElement element;
        // An emblem symbol is found only when the faction's affinity mapping name resolves to an
        // ExtendedGuiElement. Otherwise the key stays empty.
        if (this.guiPanelHelper.TryGetGuiElement(empire.Faction.AffinityMapping.Name, out element) && element is ExtendedGuiElement)
        {
            empireEmblemKey = (element as ExtendedGuiElement).SymbolString;
        }

        // Without an emblem, the entry shows the faction name. With one, it shows the emblem
        // followed by the empire name.
        if (string.IsNullOrEmpty(empireEmblemKey))
        {
            this.empireNames.Add(empireColorKey + empire.Faction.LocalizedName + "#REVERT#");
        }
        else
        {
            this.empireNames.Add(empireColorKey + empireEmblemKey + " " + empire.LocalizedName + "#REVERT#");
        }
        // A description is added in both cases, so empireDescriptions stays index-aligned with
        // empireNames and otherEmpires.
        this.empireDescriptions.Add(empireColorKey + empire.LocalizedName + " - " + empire.Faction.LocalizedName + "#REVERT#");
    }
}
