/*
 * Drives a modal panel where the player picks a minor faction from the empire's assimilable list.
 * From there the player can assimilate it into a slot, replace the slot's current occupant, or
 * dismiss an already assimilated faction. OnLoadGame creates the list, the row setup delegate and
 * the end-turn subscription, Bind attaches the empire's DepartmentOfTheInterior, and OnShow seeds
 * the selection from CurrentlyAssimilatedInSlot before RefreshContent rebuilds the rows. Rebuilds,
 * row clicks and reselection all end in RefreshButtons and RefreshFaction, which read the shared
 * SelectedMinorFaction and interactionsAllowed fields. Player choices become
 * OrderAssimilateFaction orders posted through the player controller, with replacement and
 * dismissal first going through a confirmation dialog.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Game.View;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Steam;
using Cyrotor.Unity.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using UnityEngine;

public class MinorFactionChoiceModalPanel : GuiPlayerControllerModalPanel
{
    #region Controls
    /// <summary>
    /// Table whose child rows carry MinorFactionItem components, one per assimilable faction, built
    /// from MinorFactionItemPrefab.
    /// </summary>
    public AgeTransform MinorFactionTable;

    public Transform MinorFactionItemPrefab;

    public AgePrimitiveBinkMovie MinorFactionMovie;
    public AgePrimitiveImage MinorFactionPortrait;
    public AgePrimitiveLabel MinorFactionTitle;
    public AgePrimitiveLabel MinorFactionDescription;

    public AgeControlScrollView EffectsScrollview;
    public AgeTransform EffectsTransform;
    /// <summary>
    /// Turns parsed effect descriptions into the effect list; initialised in OnLoadGame and
    /// measured in RefreshFaction to size EffectsTransform.
    /// </summary>
    public GuiEffectMapper GuiEffectMapper;

    public AgePrimitiveImage UnlockPortrait;
    public AgePrimitiveLabel UnlockName;
    public AgePrimitiveLabel UnlockClass;
    public AgePrimitiveLabel UnlockAction;

    public AgeTransform AssimilateButton;
    public AgePrimitiveLabel AssimilateCostLabel;
    public AgeTransform DismissButton;
    /// <summary>
    /// Shows the empire's EmpirePoint stock and net; its tooltip is configured in OnLoad and given
    /// the empire as context in Bind.
    /// </summary>
    public AgePrimitiveLabel EmpirePointsValue;
    #endregion

    #region Layout
    /// <summary>
    /// Slot the panel was opened for; passed unchanged to each row's SetupFactionItem.
    /// </summary>
    public int OriginSlot { get; set; }
    /// <summary>
    /// Faction whose details and buttons are shown; null hides both action buttons and clears the
    /// details.
    /// </summary>
    public MinorFaction SelectedMinorFaction { get; set; }
    /// <summary>
    /// Faction already occupying OriginSlot, or null for an empty slot. It decides whether
    /// assimilating posts at once or asks to replace, and OnShow copies it into the selection, so
    /// callers set it before showing the panel.
    /// </summary>
    public MinorFaction CurrentlyAssimilatedInSlot { get; set; }
    #endregion

    #region Services
    /// <summary>
    /// The setter moves the GameClientStateChange handler from the old service to the new one, so
    /// reassigning never subscribes twice and assigning null in OnUnloadGame detaches the panel.
    /// </summary>
    private IEndTurnService EndTurnService
    {
        get
        {
            return this.endTurnService;
        }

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
    #endregion

    #region Methods

    /// <summary>
    /// Caches the empire's DepartmentOfTheInterior and listens for assimilation changes so the list
    /// refreshes itself. RefreshContent and the row setup dereference this field, so Bind has to
    /// run before the panel is shown.
    /// </summary>
    public override void Bind(Empire empire)
    {
        base.Bind(empire);

        if (this.Empire != null)
        {
            this.departmentOfTheInterior = this.Empire.GetAgency<DepartmentOfTheInterior>();

            if (this.departmentOfTheInterior != null)
            {
                this.departmentOfTheInterior.AssimilatedFactionsCollectionChanged += this.DepartmentOfTheInterior_AssimilatedFactionsCollectionChanged;
            }

            if (this.EmpirePointsValue.AgeTransform.AgeTooltip != null)
            {
                SimulationPropertyTooltipData clientData = this.EmpirePointsValue.AgeTransform.AgeTooltip.ClientData as SimulationPropertyTooltipData;

                if (clientData != null)
                {
                    // The tooltip built in OnLoad reads its values from this context.
                    clientData.Context = empire;
                }
            }
        }
    }

    /// <summary>
    /// Reverses Bind: when a department was bound it clears the tooltip context, drops the event
    /// handler and the reference. It always forgets the selection so a later bind starts fresh.
    /// </summary>
    public override void Unbind()
    {
        base.Unbind();

        if (this.departmentOfTheInterior != null)
        {
            if (this.EmpirePointsValue.AgeTransform.AgeTooltip != null)
            {
                SimulationPropertyTooltipData clientData = this.EmpirePointsValue.AgeTransform.AgeTooltip.ClientData as SimulationPropertyTooltipData;

                if (clientData != null)
                {
                    clientData.Context = null;
                }
            }

            this.departmentOfTheInterior.AssimilatedFactionsCollectionChanged -= this.DepartmentOfTheInterior_AssimilatedFactionsCollectionChanged;
            this.departmentOfTheInterior = null;
        }

        this.SelectedMinorFaction = null;
    }

    /// <summary>
    /// Rebuilds the whole view in order: the EmpirePoint readout, the faction rows, the selection,
    /// then buttons and details. Nothing is rebuilt while the panel is hiding.
    /// </summary>
    public override void RefreshContent()
    {
        base.RefreshContent();

        if (this.IsHiding)
        {
            return;
        }

        float stockValue;
        float netValue;

        if (this.EmpirePointsValue != null)
        {
            DepartmentOfTheTreasury agency = this.Empire.GetAgency<DepartmentOfTheTreasury>();

            // A failed stock lookup is only logged; the label is still formatted afterwards.
            if (!agency.TryGetResourceStockValue(this.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpirePoint, out stockValue, false))
            {
                Diagnostics.LogError("Can't get resource stock value {0} on simulation object {1}.", new object[] { DepartmentOfTheTreasury.Resources.EmpirePoint, this.Empire.SimulationObject });
            }

            agency.TryGetNetResourceValue(this.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpirePoint, out netValue, false);
            this.EmpirePointsValue.Text = GuiFormater.FormatStockAndNet(stockValue, netValue, SimulationProperties.EmpirePoint, useFloor: false);
        }

        // The list is reused across refreshes and cleared before GetAssimilableMinorFactions
        // refills it, so factions from an earlier refresh do not linger.
        this.availableMinorFactions.Clear();
        this.departmentOfTheInterior.GetAssimilableMinorFactions(ref this.availableMinorFactions);
        // Reserves rows for the faction count from the prefab, then RefreshChildrenIList runs
        // SetupMinorEmpireSlot for each faction and its row.
        this.MinorFactionTable.ReserveChildren(this.availableMinorFactions.Count, this.MinorFactionItemPrefab, "MinorFaction");
        this.MinorFactionTable.RefreshChildrenIList(this.availableMinorFactions, this.setupMinorFactionSlotDelegate, true, false);
        var items = this.MinorFactionTable.GetChildren<MinorFactionItem>(true);

        if (items.Count > 0)
        {
            // With nothing selected, the first row not yet assimilated becomes the selection, e.g.
            // rows [A assimilated, B, C] select B; if every row is assimilated the selection stays
            // null.
            if (this.SelectedMinorFaction == null)
            {
                for (int i = 0, iLength = items.Count; i < iLength; i++)
                {
                    if (items[i].IsAssimilated == false)
                    {
                        this.SelectedMinorFaction = items[i].MinorFaction;
                        break;
                    }
                }
            }

            // Needed because SetupMinorEmpireSlot switched every row's toggle off.
            this.TryToReselectMinorFaction();
        }

        // Runs again outside the item check so an empty table or null selection still updates
        // buttons and details.
        this.RefreshButtons();
        this.RefreshFaction();
    }

    protected override IEnumerator OnHide(bool instant)
    {
        // The movie is hidden before the base hide runs.
        this.MinorFactionMovie.AgeTransform.Visible = false;
        yield return base.OnHide(instant);
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();

        if (this.EmpirePointsValue.AgeTransform.AgeTooltip != null)
        {
            this.EmpirePointsValue.AgeTransform.AgeTooltip.Class = "FIDS";
            this.EmpirePointsValue.AgeTransform.AgeTooltip.Content = "none";
            // The tooltip data names NetEmpirePoint as its main property plus a comma-joined list
            // of related properties, the last prefixed with '!'; its context starts as the current
            // empire and is replaced in Bind and cleared in Unbind.
            this.EmpirePointsValue.AgeTransform.AgeTooltip.ClientData = new SimulationPropertyTooltipData(SimulationProperties.NetEmpirePoint, string.Format("{0},{1},{2},!{3}", SimulationProperties.NetCityEmpirePoint, SimulationProperties.EmpirePoint, SimulationProperties.NetEmpirePoint, SimulationProperties.EmpirePointUpkeep), this.Empire);
        }
    }

    /// <summary>
    /// Creates the per-game state that Bind and RefreshContent need: the faction list, the end-turn
    /// subscription, the effect mapper and the row setup delegate.
    /// </summary>
    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        this.availableMinorFactions = new List<MinorFaction>();
        this.EndTurnService = Services.GetService<IEndTurnService>();
        var service = Services.GetService<IGuiService>();
        Diagnostics.Assert(service != null);
        this.GuiEffectMapper.Initialize(service, true);
        this.setupMinorFactionSlotDelegate = new AgeTransform.RefreshTableItem<MinorFaction>(this.SetupMinorEmpireSlot);
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        // Whether orders can be sent is sampled on show and kept current afterwards by
        // EndTurnService_GameClientStateChange.
        this.interactionsAllowed = this.PlayerController.CanSendOrders();
        // The panel opens on the slot's occupant; for an empty slot this is null and
        // RefreshContent then picks the first unassimilated row.
        this.SelectedMinorFaction = this.CurrentlyAssimilatedInSlot;
        this.RefreshContent();
    }

    /// <summary>
    /// Hides immediately and releases what OnLoadGame created; setting EndTurnService to null also
    /// unsubscribes the handler.
    /// </summary>
    protected override void OnUnloadGame(IGame game)
    {
        this.Hide(true);
        this.setupMinorFactionSlotDelegate = null;
        this.MinorFactionTable.DestroyAllChildren();
        this.availableMinorFactions.Clear();
        this.availableMinorFactions = null;
        this.EndTurnService = null;
        base.OnUnloadGame(game);
    }

    /// <summary>
    /// Runs after the player answers the replacement dialog; any result other than Ok changes
    /// nothing. One order carries two instructions, dismissing the current occupant first and then
    /// assimilating the selection.
    /// </summary>
    private void ConfirmAssimilateWithDismiss(object sender, MessagePanelResultEventArgs e)
    {
        MessagePanelResult result = e.Result;

        if (result != MessagePanelResult.Ok)
        {
            return;
        }

        Diagnostics.Assert(this.SelectedMinorFaction != null);

        var dismissInstruction = new OrderAssimilateFaction.AssimilationInstruction
                        {
                            AssimilationState = false, FactionName = this.CurrentlyAssimilatedInSlot.Name
                        };
        var assimilateInstruction = new OrderAssimilateFaction.AssimilationInstruction
                        {
                            AssimilationState = true, FactionName = this.SelectedMinorFaction.Name
                        };

        var order = new OrderAssimilateFaction(this.Empire.Index, new[] { dismissInstruction, assimilateInstruction });

        this.PlayerController.PostOrder(order);

        this.Hide(false);
    }

    /// <summary>
    /// Runs after the dismissal dialog and posts an order with assimilation state false for the
    /// selected faction, which RefreshButtons only offers when that faction is assimilated.
    /// </summary>
    private void ConfirmDismiss(object sender, MessagePanelResultEventArgs e)
    {
        MessagePanelResult result = e.Result;

        if (result != MessagePanelResult.Ok)
        {
            return;
        }

        Diagnostics.Assert(this.SelectedMinorFaction != null);
        var order = new OrderAssimilateFaction(this.Empire.Index, this.SelectedMinorFaction.Name, false);
        this.PlayerController.PostOrder(order);

        this.Hide(false);
    }

    private void DepartmentOfTheInterior_AssimilatedFactionsCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        this.RefreshContent();
    }

    /// <summary>
    /// Reacts only while visible and only when the ability to send orders actually changed. Losing
    /// it disables the buttons through RefreshButtons and closes any open MessagePanel, including a
    /// pending confirmation from this panel.
    /// </summary>
    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        if (this.IsVisible && this.PlayerController != null)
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
    /// With an occupied slot this asks to confirm the replacement, handled by
    /// ConfirmAssimilateWithDismiss; otherwise it posts a single assimilation order at once. The
    /// panel hides in every case, even when nothing was posted.
    /// </summary>
    private void OnAssimilateCB(GameObject obj)
    {
        if (this.PlayerController != null && this.SelectedMinorFaction != null)
        {
            if (this.CurrentlyAssimilatedInSlot != null)
            {
                this.temp = string.Format(AgeLocalizer.Instance.LocalizeString("%MinorFactionConfirmDismissReplaceFormat"), this.CurrentlyAssimilatedInSlot.LocalizedName, this.SelectedMinorFaction.LocalizedName);
                MessagePanel.Instance.Show(this.temp, string.Empty, MessagePanelButtons.OkCancel, this.ConfirmAssimilateWithDismiss, MessagePanelType.IMPORTANT, new MessagePanelButton[0]);
            }
            else
            {
                Diagnostics.Assert(this.SelectedMinorFaction != null);
                var order = new OrderAssimilateFaction(this.Empire.Index, this.SelectedMinorFaction.Name, true);
                this.PlayerController.PostOrder(order);
            }
        }

        this.Hide(false);
    }

    /// <summary>
    /// Only opens the confirmation; the order itself is posted by ConfirmDismiss, and the panel
    /// stays open until then.
    /// </summary>
    private void OnDismissCB(GameObject obj)
    {
        if (this.PlayerController != null && this.SelectedMinorFaction != null)
        {
            this.temp = string.Format(AgeLocalizer.Instance.LocalizeString("%MinorFactionConfirmDismissFormat"), this.SelectedMinorFaction.LocalizedName);
            MessagePanel.Instance.Show(this.temp, string.Empty, MessagePanelButtons.OkCancel, this.ConfirmDismiss, MessagePanelType.IMPORTANT, new MessagePanelButton[0]);
        }
    }

    private void OnCancelCB(GameObject obj)
    {
        this.Hide(false);
    }

    /// <summary>
    /// Makes the clicked toggle the only one switched on and takes its data object as the
    /// selection. A click matching no row turns every toggle off but keeps the previous selection.
    /// </summary>
    private void OnSelectItemCB(GameObject obj)
    {
        List<MinorFactionItem> minorFactionItems = this.MinorFactionTable.GetChildren<MinorFactionItem>(true);

        for (int index = 0; index < minorFactionItems.Count; index++)
        {
            minorFactionItems[index].Toggle.State = obj == minorFactionItems[index].Toggle.gameObject;

            if (minorFactionItems[index].Toggle.State)
            {
                this.SelectedMinorFaction = (MinorFaction)minorFactionItems[index].Toggle.OnSwitchDataObject;
            }
        }

        this.RefreshButtons();
        this.RefreshFaction();
    }

    /// <summary>
    /// Row setup called by RefreshChildrenIList for each faction: it checks by name whether the
    /// faction is assimilated and where it sits in AssimilatedFactions, or -1 if absent. The loop
    /// does not stop at a match, so the last matching position wins; e.g. names [X, Y] and faction
    /// Y give slotIndex 1.
    /// </summary>
    private void SetupMinorEmpireSlot(AgeTransform tableitem, MinorFaction minorFaction, int index)
    {
        bool factionIsAssimilated = false;
        int slotIndex = -1;
        ReadOnlyCollection<Faction> assimilatedFactions = this.departmentOfTheInterior.AssimilatedFactions;

        for (int i = 0; i < assimilatedFactions.Count; i++)
        {
            if (this.departmentOfTheInterior.AssimilatedFactions[i].Name == minorFaction.Name)
            {
                factionIsAssimilated = true;
                slotIndex = i;
            }
        }

        var minorFactionItem = tableitem.GetComponent<MinorFactionItem>();

        minorFactionItem.SetupFactionItem(minorFaction, factionIsAssimilated, this.OriginSlot, slotIndex, this.departmentOfTheInterior, this.gameObject);

        // Every row starts deselected; TryToReselectMinorFaction switches the selected row's
        // toggle back on afterwards.
        minorFactionItem.Toggle.State = false;
    }

    /// <summary>
    /// Picks one of three states. Nothing selected hides both buttons. An assimilated selection
    /// shows Dismiss, enabled only while orders can be sent. Otherwise Assimilate is shown with its
    /// cost.
    /// </summary>
    private void RefreshButtons()
    {
        if (this.SelectedMinorFaction == null)
        {
            this.AssimilateButton.Visible = false;
            this.DismissButton.Visible = false;
        }
        else if (this.departmentOfTheInterior.AssimilatedFactions.Any(match => match.Name == this.SelectedMinorFaction.Name))
        {
            // If an assimilated faction is selected, show the dismiss button instead of the assimilate.
            this.AssimilateButton.Visible = false;
            // The cost label is cleared because no assimilation is offered.
            this.AssimilateCostLabel.Text = string.Empty;
            this.DismissButton.Visible = true;
            this.DismissButton.Enable = this.interactionsAllowed;
        }
        else
        {
            this.AssimilateButton.Visible = true;

            // Enable the assimilate button if the empire can afford it and orders can be sent.
            this.AssimilateButton.Enable = this.departmentOfTheInterior.CanAffordAssimilation() && this.interactionsAllowed;

            // If we're switching one out, we want the price to be free!
            int freeCostOffset = 0;

            // The offset passed to GetAssimilationCost is 0 for an empty slot and -1 when an
            // occupant is being replaced.
            if (this.CurrentlyAssimilatedInSlot != null)
            {
                freeCostOffset = -1;
            }

            float cost = DepartmentOfTheInterior.GetAssimilationCost(this.Empire, freeCostOffset);
            // The cost is shown even when the button is disabled because the empire cannot afford
            // it.
            this.AssimilateCostLabel.Text = GuiFormater.FormatInstantCost(this.Empire, cost, DepartmentOfTheTreasury.Resources.EmpirePoint, false, 1);
            this.DismissButton.Visible = false;
        }
    }

    /// <summary>
    /// Fills the detail view for SelectedMinorFaction from three sources: the faction's GUI
    /// element, its parsed effects, and the unit body whose affinity matches the faction's. With no
    /// selection every field is cleared and the effects list hidden.
    /// </summary>
    private void RefreshFaction()
    {
        if (this.IsHiding)
        {
            return;
        }

        if (this.SelectedMinorFaction != null)
        {
            IGuiService service = Services.GetService<IGuiService>();
            var guiPanelHelper = service.GuiPanelHelper;
            var minorFaction = this.SelectedMinorFaction;
            Diagnostics.Assert(minorFaction != null);
            GuiElement element;

            // Details.
            if (guiPanelHelper.TryGetGuiElement(minorFaction.Name, out element))
            {
                this.MinorFactionTitle.Text = element.Title;
                this.MinorFactionDescription.Text = element.Description;
                Texture2D texture;

                if (guiPanelHelper.TryGetTextureFromIcon(element, GuiPanel.IconSize.Large, out texture))
                {
                    this.MinorFactionPortrait.Image = texture;
                }
                else
                {
                    this.MinorFactionPortrait.Image = null;
                }

                bool movieVisible = false;
                // The movie is hidden here too; movieVisible is never set to true.
                this.MinorFactionMovie.AgeTransform.Visible = movieVisible;
            }

            // Bonuses!
            effectDescriptions.Clear();
            var faction = minorFaction;

            // Factions that provide descriptor effects are parsed into effectDescriptions, which
            // is cleared just above so effects from the previous selection do not pile up. The
            // container is then sized to the list height plus its top margin and scrolled to the
            // top.
            if (faction is IDescriptorEffectProvider)
            {
                service.GuiSimulationParser.ParseSimulationDescriptor(faction, this.effectDescriptions, null, false, false);
                this.GuiEffectMapper.LoadEffects(this.effectDescriptions, true);
                this.EffectsTransform.Height = this.GuiEffectMapper.EffectsList.Height + this.GuiEffectMapper.EffectsList.PixelMarginTop;
                this.EffectsScrollview.ResetUp();
            }
            else
            {
                this.GuiEffectMapper.UnloadEffects();
            }

            this.GuiEffectMapper.GetComponent<AgeTransform>().Visible = true;

            // We can't unlock tech, so Show the unit that the faction unlocks instead.
            var database = Databases.GetDatabase<UnitBodyDefinition>(false);
            var values = database.GetValues();
            UnitBodyDefinition unitBodyDefinition = null;

            if (values != null)
            {
                Diagnostics.Assert(faction.Affinity != null);
                // Takes the first unit body whose affinity name equals the faction's; bodies
                // without an affinity are skipped.
                unitBodyDefinition = Array.Find(values, delegate(UnitBodyDefinition definition) { return definition.Affinity != null && definition.Affinity.Name == faction.Affinity.Name; });
            }

            Diagnostics.Assert(this.UnlockName != null);
            Diagnostics.Assert(this.UnlockPortrait != null);

            if (unitBodyDefinition != null)
            {
                if (guiPanelHelper.TryGetGuiElement(unitBodyDefinition.Name, out element))
                {
                    this.UnlockName.Text = element.Title;
                    Texture2D texture;

                    if (guiPanelHelper.TryGetTextureFromIcon(element, GuiPanel.IconSize.Large, out texture))
                    {
                        this.UnlockPortrait.Image = texture;
                    }

                    AgeTooltip tooltip = this.UnlockPortrait.AgeTransform.AgeTooltip;

                    if (tooltip != null)
                    {
                        tooltip.Class = unitBodyDefinition.TooltipClass;
                        tooltip.Content = unitBodyDefinition.Name;
                        tooltip.ClientData = unitBodyDefinition;
                    }
                }

                if (guiPanelHelper.TryGetGuiElement(unitBodyDefinition.SubCategory, out element))
                {
                    this.UnlockClass.Text = element.Title;
                }
            }
            else
            {
                // With no matching unit body, the name shows a dash and the class and portrait are
                // cleared.
                this.UnlockName.Text = "-";
                this.UnlockClass.Text = string.Empty;
                this.UnlockPortrait.Image = null;
            }
        }
        else
        {
            this.MinorFactionMovie.AgeTransform.Visible = false;
            this.MinorFactionTitle.Text = string.Empty;
            this.MinorFactionDescription.Text = string.Empty;
            this.MinorFactionPortrait.Image = null;
            this.UnlockName.Text = string.Empty;
            this.UnlockClass.Text = string.Empty;
            this.UnlockAction.Text = string.Empty;
            this.UnlockPortrait.Image = null;
            this.GuiEffectMapper.GetComponent<AgeTransform>().Visible = false;
        }
    }

    /// <summary>
    /// Sets each row's toggle on exactly when its faction name matches the selection, then
    /// refreshes buttons and details. Does nothing without a selection.
    /// </summary>
    private void TryToReselectMinorFaction()
    {
        if (this.SelectedMinorFaction != null)
        {
            List<MinorFactionItem> minorFactionItems = this.MinorFactionTable.GetChildren<MinorFactionItem>(true);

            for (int index = 0; index < minorFactionItems.Count; index++)
            {
                minorFactionItems[index].Toggle.State = minorFactionItems[index].MinorFaction.Name == this.SelectedMinorFaction.Name;
            }

            this.RefreshButtons();
            this.RefreshFaction();
        }
    }

    #endregion

    #region Fields
    private List<MinorFaction> availableMinorFactions;
    private DepartmentOfTheInterior departmentOfTheInterior;
    private IEndTurnService endTurnService;
    private AgeTransform.RefreshTableItem<MinorFaction> setupMinorFactionSlotDelegate;
    /// <summary>
    /// Whether the player controller could send orders at the last check; true until OnShow samples
    /// it.
    /// </summary>
    protected bool interactionsAllowed = true;
    private List<EffectDescription> effectDescriptions = new List<EffectDescription>();
    /// <summary>
    /// Holds the most recently formatted confirmation text.
    /// </summary>
    private string temp = string.Empty;
    #endregion
}
