using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using UnityEngine;

/// <summary>
/// GUI display of a battle.
/// </summary>
public class BattleSidePanel : GuiPlayerControllerPanel
{
    /// <summary>
    /// Prefab for the contender items.
    /// </summary>
    public Transform ContenderItemPrefab;

    /// <summary>
    /// Gets or sets the faction portrait.
    /// </summary>
    /// <value>
    /// The faction portrait.
    /// </value>
    public AgePrimitiveImage FactionPortrait;

    /// <summary>
    /// Gets or sets the faction icon.
    /// </summary>
    /// <value>
    /// The faction icon.
    /// </value>
    public AgePrimitiveImage FactionIcon;

    /// <summary>
    /// Gets or sets the faction icon background.
    /// </summary>
    /// <value>
    /// The faction icon background.
    /// </value>
    public AgePrimitiveImage FactionIconBackground;

    /// <summary>
    /// Gets or sets the army title.
    /// </summary>
    /// <value>
    /// The army title.
    /// </value>
    public AgePrimitiveLabel ArmyTitle;

    /// <summary>
    /// Gets or sets the army leader portrait.
    /// </summary>
    /// <value>
    /// The army leader portrait.
    /// </value>
    public AgePrimitiveImage ArmyLeaderPortrait;

    /// <summary>
    /// Gets or sets the army leader life gauge.
    /// </summary>
    /// <value>
    /// The army leader life gauge.
    /// </value>
    public AgePrimitiveImage ArmyLeaderLifeGauge;

    /// <summary>
    /// Gets or sets the army leader level up image.
    /// </summary>
    /// <value>
    /// The army leader level up image.
    /// </value>
    public AgeTransform ArmyLeaderLevelUpImage;

    /// <summary>
    /// Gets or sets the army leader destroyed cross image.
    /// </summary>
    /// <value>
    /// The army leader destroyed cross image.
    /// </value>
    public AgeTransform ArmyLeaderDestroyedCrossImage;

    /// <summary>
    /// Gets or sets the army leader last stand image.
    /// </summary>
    /// <value>
    /// The army leader last stand image.
    /// </value>
    public AgeTransform ArmyLeaderLastStandImage;

    /// <summary>
    /// Gets or sets the no army leader transform.
    /// </summary>
    /// <value>
    /// The no army leader transform.
    /// </value>
    public AgeTransform NoArmyLeaderTransform;

    /// <summary>
    /// Gets or sets the contender container.
    /// </summary>
    /// <value>
    /// The contender container.
    /// </value>
    public AgeTransform ContendersContainer;

    /// <summary>
    /// Gets or sets the contender scroll view.
    /// </summary>
    /// <value>
    /// The contender scroll view.
    /// </value>
    public AgeControlScrollView ContendersScrollView;

    /// <summary>
    /// Gets or sets the up and down button container.
    /// </summary>
    /// <value>
    /// The up and down button container.
    /// </value>
    public AgeTransform UpDownButtonsContainer;

    /// <summary>
    /// Gets or sets the move up button.
    /// </summary>
    /// <value>
    /// The move up button.
    /// </value>
    public AgeControlButton MoveUpButton;

    /// <summary>
    /// Gets or sets the move down button.
    /// </summary>
    /// <value>
    /// The move down button.
    /// </value>
    public AgeControlButton MoveDownButton;

    /// <summary>
    /// The garrison selected for ordering.
    /// </summary>
    private GuiGarrison selectedGuiGarrison;

    /// <summary>
    /// The index of the selected garrison.
    /// </summary>
    private int selectedGuiGarrisonIndex;

    /// <summary>
    /// The delegate that refreshes a contender item.
    /// </summary>
    private AgeTransform.RefreshTableItem<GuiGarrison> refreshGuiGarrisonDelegate;

    /// <summary>
    /// Determines whether the currently selected army is the privateers army.
    /// </summary>
    private bool selectedArmyIsPrivateers;

    #region Properties

    /// <summary>
    /// Gets or sets the encounter whose military power who currently selected.
    /// </summary>
    /// <value>
    /// The selected encounter.
    /// </value>
    private Encounter Encounter { get; set; }

    /// <summary>
    /// Gets or sets the contenders.
    /// </summary>
    /// <value>
    /// The contenders.
    /// </value>
    private List<GuiGarrison> GuiGarrisons { get; set; }

    /// <summary>
    /// Gets the garrison first contender.
    /// </summary>
    /// <value>
    /// The first contender.
    /// </value>
    private GuiGarrison MainGuiGarrison
    {
        // First garrison in the list, used as the main contender. Indexing throws on an empty
        // list, so every caller relies on at least one garrison being bound.
        get { return this.GuiGarrisons[0]; }
    }

    /// <summary>
    /// Gets or sets the selected contender.
    /// </summary>
    /// <value>
    /// The selected contender.
    /// </value>
    private GuiGarrison SelectedGuiGarrison
    {
        get { return this.selectedGuiGarrison; }
        // The index is looked up by GUID in the current list and is -1 when the garrison is not in
        // it. A null value never touches the list, so clearing the selection is allowed while
        // GuiGarrisons is null.
        set
        {
            this.selectedGuiGarrison = value;
            if (this.selectedGuiGarrison != null)
            {
                this.selectedGuiGarrisonIndex = this.GuiGarrisons.FindIndex(guiGarrison => guiGarrison.GUID == this.selectedGuiGarrison.GUID);
            }
            else
            {
                this.selectedGuiGarrisonIndex = -1;
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is read only.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is read only; otherwise, <c>false</c>.
    /// </value>
    private bool ReadOnly { get; set; }

    #endregion

    /// <summary>
    /// Fills the faction header and leader block from the main garrison, then rebuilds the
    /// contender list and the move buttons.
    /// </summary>
    public override void RefreshContent()
    {
        base.RefreshContent();

        // @Note: After loading the game, the GUI panels are pooled and reused, so some processing needs to be done when they are shown.
        // However, this functions gets called after the Awake() function call but before the Show() function call.
        // Because of this it is possible for the content to refresh while this GUI panel is actually disabled and unbound.
        // The two member fields of the Encounter and the contenders are then found unvalid.
        // Keep an eye out for any processing that may throw null exceptions beyond this point...
        if (this.Empire == null || this.GuiGarrisons == null)
        {
            Diagnostics.LogWarning("Trying to refresh the BattleSidePanel while it is not bound");
            return;
        }

        // Faction portrait, logo, tint and title all come from the first garrison, not from the
        // selected one.
        this.FactionPortrait.Image = this.MainGuiGarrison.GetFactionIcon(GuiPanel.IconSize.Leader, this.Empire);
        this.FactionIcon.Image = this.MainGuiGarrison.GetFactionIcon(GuiPanel.IconSize.LogoLarge, this.Empire);
        this.FactionIconBackground.TintColor = this.MainGuiGarrison.GetEmpireColor(this.Empire);
        this.ArmyTitle.Text = this.MainGuiGarrison.GetLocalizedName(this.Empire);

        if (this.MainGuiGarrison.GuiHero != null)
        {
            this.ArmyLeaderPortrait.Image = this.MainGuiGarrison.GuiHero.GetPortraitTexture(GuiPanel.IconSize.Small);
            IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
            Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");
            IDownloadableContentService downloadableContent = Services.GetService<IDownloadableContentService>();
            // The shifted portrait replaces the Small portrait only when this content is shared
            // and both lookups succeed. Otherwise the portrait set above stays.
            if ((downloadableContent != null) && downloadableContent.IsShared(DownloadableContent13.ReadOnlyName))
            {
                // Read-only - Display shifted hero if allowed and available
                GuiElement shiftedPortraitGuiElement;
                if (
                        (this.MainGuiGarrison.GuiHero.IsShifted) &&
                        (guiPanelHelper.TryGetGuiElement(this.MainGuiGarrison.GuiHero.UnitDesign.Name, out shiftedPortraitGuiElement))
                )
                {
                    Texture2D shiftedPortrait;
                    if (guiPanelHelper.TryGetTextureFromIcon(shiftedPortraitGuiElement, GuiPanel.IconSize.ShiftedLarge, out shiftedPortrait))
                    {
                        this.ArmyLeaderPortrait.Image = shiftedPortrait;
                    }
                }
            }
            this.ArmyLeaderPortrait.AgeTransform.Visible = true;
            // Foreign heroes are still shown but cannot be clicked.
            this.ArmyLeaderPortrait.AgeTransform.Enable = this.MainGuiGarrison.GuiEmpire.Index == this.Empire.Index; // Only native heroes should @be usable.
            this.NoArmyLeaderTransform.Visible = false;

            this.ArmyLeaderPortrait.AgeTransform.AgeTooltip.Class = "Unit";
            this.ArmyLeaderPortrait.AgeTransform.AgeTooltip.ClientData = this.MainGuiGarrison.GuiHero;
            this.ArmyLeaderPortrait.AgeTransform.AgeTooltip.Content = this.MainGuiGarrison.GuiHero.Title;

            // The gauge's top edge is pushed down by the missing health. For example, HealthRatio
            // 0.25 gives PercentTop 75, so only the bottom quarter is filled.
            this.ArmyLeaderLifeGauge.AgeTransform.PercentTop = 100f * (1f - this.MainGuiGarrison.GuiHero.HealthRatio);
            this.ArmyLeaderLifeGauge.TintColor = this.MainGuiGarrison.GuiHero.HealthColor;
            this.ArmyLeaderLifeGauge.AgeTransform.Alpha = 1f;

            // The cross is shown for a dead hero and also for an injured one.
            this.ArmyLeaderDestroyedCrossImage.Alpha = (this.MainGuiGarrison.GuiHero.Health <= 0f) || this.MainGuiGarrison.GuiHero.IsInjured ? 1f : 0f;
            this.ArmyLeaderLevelUpImage.Alpha = this.MainGuiGarrison.GuiHero.HasJustLeveledUp ? 1f : 0f;
            this.ArmyLeaderLastStandImage.Alpha = this.MainGuiGarrison.GuiHero.HasBeenLastStanding ? 1f : 0f;
        }
        else
        {
            // Every leader overlay is reset because the panel is pooled and would otherwise keep
            // the previous hero's state.
            this.ArmyLeaderPortrait.Image = null;
            this.ArmyLeaderPortrait.AgeTransform.Visible = false;
            this.NoArmyLeaderTransform.Visible = true;

            this.ArmyLeaderLifeGauge.AgeTransform.Alpha = 0f;

            this.ArmyLeaderLevelUpImage.Alpha = 0f;
            this.ArmyLeaderDestroyedCrossImage.Alpha = 0f;
            this.ArmyLeaderLastStandImage.Alpha = 0f;
        }

        // Ranking order applies only when no manual order exists. Otherwise RefreshContenders
        // reorders the list from the manual list.
        if (this.Encounter.ManualSortedReinforcements == null ||
            this.Encounter.ManualSortedReinforcements.Count == 0)
        {
            this.GuiGarrisons.Sort((left, right) => left.ReinforcementRanking.CompareTo(right.ReinforcementRanking));
        }

        this.RefreshContenders();
        this.RefreshButtons();
    }
    
    #region GuiPanel Members

    /// <summary>
    /// Parameters are [0] the Encounter, [1] the garrison list and [2] an optional read-only bool.
    /// A missing parameter leaves the value from the previous show, which OnHide has cleared.
    /// </summary>
    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

        if (parameters.Length > 0)
        {
            this.Encounter = parameters[0] as Encounter;
        }
        if (parameters.Length > 1)
        {
            this.GuiGarrisons = parameters[1] as List<GuiGarrison>;
        }
        if (parameters.Length > 2 && parameters[2] is bool)
        {
            this.ReadOnly = ((bool)parameters[2]);
        }

        // Clears any selection left from a previous battle before the list is rebuilt.
        this.OnToggleSelection(null);
        this.RefreshContent();
    }

    /// <summary>
    /// Clearing the list makes RefreshContent bail out through its guard while the panel is hidden.
    /// </summary>
    protected override IEnumerator OnHide(bool instant)
    {
        this.SelectedGuiGarrison = null;
        this.GuiGarrisons = null;
        this.Encounter = null;
        return base.OnHide(instant);
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        // One delegate instance is kept and passed to every RefreshChildrenIList call.
        this.refreshGuiGarrisonDelegate = new AgeTransform.RefreshTableItem<GuiGarrison>(this.RefreshGuiGarrison);
    }

    protected override void OnUnload()
    {
        this.refreshGuiGarrisonDelegate = null;
        base.OnUnload();
    }

    #endregion
    
    #region Click and Callback Methods

    /// <summary>
    /// Occurs when the army leader is clicked.
    /// </summary>
    /// <param name="obj">The object.</param>
    private void OnClickLeaderCB(GameObject obj)
    {
        if (this.MainGuiGarrison.GuiHero != null)
        {
            Unit leaderUnit = this.MainGuiGarrison.GuiHero.TryGetUnit();
            // Opens the inspection panel only when the hero still resolves to a unit.
            if (leaderUnit != null)
            {
                // Hero
                Services.GetService<IGuiService>().Show(typeof(HeroInspectionModalPanel), this.MainGuiGarrison.GuiHero.TryGetUnit(), "readonly");
            }
        }
    }

    /// <summary>
    /// Called when the move up button is clicked.
    /// </summary>
    /// <param name="obj">The object.</param>
    private void OnMoveUpCB(GameObject obj)
    {
        if (this.SelectedGuiGarrison != null)
        {
            // RefreshButtons enables this only when the item above is not the main contender, so
            // the main garrison keeps the top slot.
            this.SwapSelectedGuiGarrisonWithIndex(this.selectedGuiGarrisonIndex - 1);
        }
    }

    /// <summary>
    /// Called when the move down button is clicked.
    /// </summary>
    /// <param name="obj">The object.</param>
    private void OnMoveDownCB(GameObject obj)
    {
        if (this.SelectedGuiGarrison != null)
        {
            this.SwapSelectedGuiGarrisonWithIndex(this.selectedGuiGarrisonIndex + 1);
        }
    }

    /// <summary>
    /// Called when a garrison toggle is toggled.
    /// </summary>
    /// <param name="contenderItem">The contender item that was selected.</param>
    private void OnToggleSelection(ContenderItem contenderItem)
    {
        if (contenderItem != null)
        {
            this.SelectedGuiGarrison = contenderItem.GuiGarrison;
        }
        else
        {
            this.SelectedGuiGarrison = null;
        }

        this.EnforceRadio();
        this.RefreshButtons();
    }

    #endregion

    /// <summary>
    /// Enforces the contender radio button group.
    /// </summary>
    private void EnforceRadio()
    {
        // At most one toggle stays on: the item whose garrison is the same reference as the
        // selection.
        for (int i = 0; i < this.ContendersContainer.GetChildren().Count; i++)
        {
            ContenderItem contenderItem = this.ContendersContainer.GetChildren()[i].GetComponent<ContenderItem>();
            
            // @Note: Testing the GuiGarrison index makes more sense but it seems to not work.
            contenderItem.SelectionToggle.State = contenderItem.GuiGarrison == this.SelectedGuiGarrison;
        }
    }

    /// <summary>
    /// Swaps the selected Gui garrison with the one of the provided index.
    /// </summary>
    /// <param name="otherGuiGarrisonIndex">Index of the other gui garrison.</param>
    private void SwapSelectedGuiGarrisonWithIndex(int otherGuiGarrisonIndex)
    {
        // Further swaps are blocked until OnOrderResponse re-enables the panel.
        this.AgeTransform.Enable = false;
        GuiGarrison otherGuiGarrison = this.GuiGarrisons[otherGuiGarrisonIndex];

        Ticket ticket;
        OrderSwitchContendersReinforcementRanking orderSwitchContendersReinforcementRanking = new OrderSwitchContendersReinforcementRanking(this.Encounter.GUID, this.SelectedGuiGarrison.Contender.GUID, otherGuiGarrison.Contender.GUID);
        this.PlayerController.PostOrder(orderSwitchContendersReinforcementRanking, out ticket, this.OnOrderResponse);

        // The swap is applied locally at once, without waiting for the order result.
        this.GuiGarrisons[this.selectedGuiGarrisonIndex] = otherGuiGarrison;
        this.GuiGarrisons[otherGuiGarrisonIndex] = this.SelectedGuiGarrison;

        // Update the manual ranking locally in addition of sending the order to the server.
        this.Encounter.ManualSortedReinforcements = new List<GuiGarrison>(this.GuiGarrisons.Count);
        // The manual list is rebuilt as a copy of the whole current order. Its presence makes
        // RefreshContent skip the ranking sort. For example, [A, B, C] with C moved up becomes [A,
        // C, B].
        for (int i = 0; i < this.GuiGarrisons.Count; i++)
        {
            this.Encounter.ManualSortedReinforcements.Add(this.GuiGarrisons[i]);
        }

        // The selected index is recomputed when RefreshGuiGarrison re-selects the moved item.
        this.RefreshContenders();
        this.RefreshButtons();
    }

    /// <summary>
    /// Called when the order response is received.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="args">The <see cref="TicketRaisedEventArgs"/> instance containing the event data.</param>
    private void OnOrderResponse(object sender, TicketRaisedEventArgs args)
    {
        // The panel is re-enabled for every result, including failures.
        this.AgeTransform.Enable = true;
        if (args.Result != PostOrderResponse.Processed)
        {
            // Refresh to update the battle military power gauge which displays the garrison sorted by ranking.
            this.RefreshContent();
        }
    }

    /// <summary>
    /// Refreshes the content of the contenders to be engaged.
    /// </summary>
    private void RefreshContenders()
    {
        // The privateers flag is set again only while item 0 is being refreshed, so later items
        // read the value for this pass.
        this.selectedArmyIsPrivateers = false;

        this.ContendersContainer.DestroyAllChildren();
        this.ContendersContainer.ReserveChildren(this.GuiGarrisons.Count, this.ContenderItemPrefab, "Contender");

        if (this.Encounter.ManualSortedReinforcements != null &&
            this.Encounter.ManualSortedReinforcements.Count > 0)
        {
            // Rebuilds the list in manual order, matched by GUID. Manual entries with no match are
            // skipped, and garrisons missing from the manual list are dropped. For example, manual
            // [B, A] over [A, B, C] gives [B, A]. If nothing matches, the list is kept as it was.
            var guiGarrisonsSorted = new List<GuiGarrison>(this.GuiGarrisons.Count);
            for (var i = 0; i < this.Encounter.ManualSortedReinforcements.Count; i++)
            {
                for (var j = 0; j < this.GuiGarrisons.Count; j++)
                {
                    if (this.GuiGarrisons[j].GUID == this.Encounter.ManualSortedReinforcements[i].GUID)
                    {
                        guiGarrisonsSorted.Add(this.GuiGarrisons[j]);
                        break;
                    }
                }
            }

            if (guiGarrisonsSorted.Count > 0)
            {
                this.GuiGarrisons = new List<GuiGarrison>(guiGarrisonsSorted);
            }
        }

        this.ContendersContainer.RefreshChildrenIList(this.GuiGarrisons, refreshGuiGarrisonDelegate, true, false);
    
        List<ContenderItem> guiGarrisonItems = this.ContendersContainer.GetChildren<ContenderItem>(true);
        if (guiGarrisonItems.Count > 0)
        {
            // Stacks the items top to bottom. With margin 4, item height 40 and spacing 2, the Y
            // values are 4, 46 and 88, and the container height is 88 + 40 + 4 = 132.
            float offsetY = this.ContendersContainer.VerticalMargin;
            for (int i = 0; i < guiGarrisonItems.Count; i++)
            {
                guiGarrisonItems[i].AgeTransform.Y = offsetY;
                offsetY = offsetY + guiGarrisonItems[i].AgeTransform.Height + this.ContendersContainer.VerticalSpacing;
            }


            this.ContendersContainer.Height = guiGarrisonItems[guiGarrisonItems.Count - 1].AgeTransform.Y + guiGarrisonItems[guiGarrisonItems.Count - 1].AgeTransform.Height + this.ContendersContainer.VerticalMargin;
            // The scroll view must be recomputed after the container height changes.
            this.ContendersScrollView.OnPositionRecomputed();
        }
    }

    /// <summary>
    /// Refreshes a Gui Garrison.
    /// </summary>
    /// <param name="tableItem">The table item.</param>
    /// <param name="guiGarrison">The item.</param>
    /// <param name="index">The table index.</param>
    private void RefreshGuiGarrison(AgeTransform tableItem, GuiGarrison guiGarrison, int index)
    {
        ContenderItem contenderItem = tableItem.GetComponent<ContenderItem>();
        Diagnostics.Assert(contenderItem != null);
        
        // make invisible for empires when scouted armies are camouflaged
        IVisibilityService visibilityService;
        // Camouflage and privateer filtering runs only during Setup and only when a game is
        // available. In other cases every item is shown.
        if ((this.GameService != null) && (GameService.Game != null) && (this.Encounter.EncounterState == EncounterState.Setup))
        {
            visibilityService = GameService.Game.Services.GetService<IVisibilityService>();
            Diagnostics.Assert(visibilityService != default(IVisibilityService));
            IGameEntityRepositoryService gameEntityRepositoryService = GameService.Game.Services.GetService<IGameEntityRepositoryService>();
            Diagnostics.Assert(gameEntityRepositoryService != null);
            IGameEntity gameEntity;
            if(gameEntityRepositoryService.TryGetValue(GuiGarrisons[index].GUID, out gameEntity))
            {
                Army army = gameEntity as Army;
                if (army != null && army.Empire != Empire)
                {
                    // The privateers flag comes only from the first item, and only when that item
                    // is another empire's army.
                    if (index == 0)
                    {
                        this.selectedArmyIsPrivateers = army.IsPrivateers;
                    }

                    // A hidden item returns before RefreshContent and before re-selection, so it
                    // cannot regain the selection.
                    if (army.IsCamouflaged && army.Empire.Index != this.Empire.Index)
                    {
                        bool isArmyDetected = visibilityService.IsWorldPositionDetectedFor(army.WorldPosition, Empire);
                        if (isArmyDetected == false)
                        {
                            tableItem.Visible = false;
                            return;
                        }
                    }

                    // Always hide other garrisons when the selected one is the privateers.
                    if (index > 0)
                    {
                        // Later foreign armies are hidden if they are privateers themselves, and
                        // all of them are hidden once the first one is.
                        if (army.IsPrivateers || this.selectedArmyIsPrivateers)
                        {
                            tableItem.Visible = false;
                            return;
                        }
                    }
                }
                else if (army == null && this.selectedArmyIsPrivateers)
                {
                    // Hide fleets when the selected garrison is the privateers.
                    tableItem.Visible = false;
                    return;
                }
            }
        }

        contenderItem.RefreshContent(guiGarrison, this.Empire, this.ReadOnly, base.gameObject);

        // Attempt to re-select the previously selected item.
        if (contenderItem.GuiGarrison == this.SelectedGuiGarrison)
        {
            contenderItem.SelectionToggle.State = true;
            // This re-runs the setter, so the selected index follows the item's new position, and
            // the buttons are refreshed.
            this.OnToggleSelection(contenderItem);
        }
    }

    /// <summary>
    /// Refreshes the buttons.
    /// </summary>
    private void RefreshButtons()
    {
        // Both buttons start disabled, and each is enabled only by its own rule below.
        this.MoveUpButton.AgeTransform.Enable = false;
        this.MoveDownButton.AgeTransform.Enable = false;

        this.UpDownButtonsContainer.Enable = this.SelectedGuiGarrison != null;
        // Nothing is enabled while the container is hidden or no garrison is selected.
        if (!this.UpDownButtonsContainer.Visible || this.SelectedGuiGarrison == null)
        {
            return;
        }

        if (this.selectedGuiGarrisonIndex > 0)
        {
            GuiGarrison otherGuiGarrison = this.GuiGarrisons[this.selectedGuiGarrisonIndex - 1];
            if (otherGuiGarrison.IsMainContender == false)
            {
                this.MoveUpButton.AgeTransform.Enable = true;
            }
        }

        // Moving down is allowed for any item except the last.
        if (this.selectedGuiGarrisonIndex < this.GuiGarrisons.Count - 1)
        {
            this.MoveDownButton.AgeTransform.Enable = true;
        }
    }
}
