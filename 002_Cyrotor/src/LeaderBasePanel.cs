/*
 * Shows the hero leading a garrison (an army or a city) and offers assign/unassign, heal,
 * force-shift and immolate actions for that hero. Bind attaches the panel to a garrison,
 * subscribes to its hero, encounter and treasury events, and records whether the garrison belongs
 * to another empire; Unbind reverses each step. Those events, end-turn client state changes and
 * order responses all lead back to RefreshContent or RefreshButtons. Each button method first
 * resets its button and then turns it on only when every condition holds. The encounter check runs
 * last and can disable all four buttons. The action callbacks check their conditions again and
 * post orders through the active player controller.
 */
using System.Collections;
using System.Text;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using UnityEngine;
using Services = Cyrotor.Unity.Framework.Services;

public abstract class LeaderBasePanel : GuiPanel
{
    public HeroCard HeroCard;
    public AgeControlButton AssignmentButton;
    public AgePrimitiveLabel AssignmentLabel;
    public AgeControlButton HealButton;
    public AgePrimitiveLabel HealPriceLabel;
    public AgeControlButton ForceShiftButton;
    public AgePrimitiveLabel ForceShiftPriceLabel;
    public AgeControlButton ImmolateButton;
    public AgeTransform Immolated;
    /// <summary>
    /// Assigned through the DepartmentOfTheTreasury property so its resource event handler moves
    /// along with the instance.
    /// </summary>
    private DepartmentOfTheTreasury departmentOfTheTreasury;
    private DepartmentOfEducation departmentOfEducation;
    private IGarrison garrison;
    private Unit hero;
    private GuiHero guiHero;
    private IEndTurnService endTurnService;
    private ISeasonService seasonService;
    /// <summary>
    /// Each subclass decides which units qualify for its leader role.
    /// </summary>
    protected abstract bool CheckLeaderAbility(Unit unit);
    /// <summary>
    /// Holds whether the active player may send orders. It is captured in OnShow and updated on
    /// client state changes, and it gates every action button's Enable.
    /// </summary>
    protected bool interactionsAllowed = true;

    public IGarrison Garrison
    {
        get => this.garrison;
        // Detaches the handlers from the old garrison before attaching them to the new one, so
        // assigning null is how they are dropped. Reassigning the same instance still leaves
        // exactly one subscription.
        private set
        {
            if (this.garrison != null)
            {
                this.garrison.HeroChange -= Garrison_HeroChange;
                this.garrison.EncounterChange -= Garrison_EncounterChange;
            }
            this.garrison = value;
            if (this.garrison != null)
            {
                this.garrison.HeroChange += Garrison_HeroChange;
                this.garrison.EncounterChange += Garrison_EncounterChange;
            }
        }
    }

    public Unit Hero
    {
        get => this.hero;
        private set
        {
            if (this.hero != null)
            {
                this.hero.Refreshed -= Hero_Refreshed;
            }

            this.hero = value;
            if (this.hero != null)
            {
                this.hero.Refreshed += Hero_Refreshed;
            }
        }
    }

    /// <summary>
    /// The setter builds its own GuiHero from the hero field instead of keeping the assigned value,
    /// so Hero must be set before this property; BindHero keeps that order.
    /// </summary>
    public GuiHero GuiHero
    {
        get => this.guiHero;
        private set
        {
            if (this.guiHero != null)
            {
                this.guiHero = null;
            }
            this.guiHero = value;
            if (this.guiHero != null)
            {
                this.guiHero = new GuiHero(this.hero, null);
            }
        }
    }

    /// <summary>
    /// Set to true in Unbind so that an unbound panel hides the buttons reserved to the owning
    /// empire.
    /// </summary>
    protected bool IsOtherEmpire { get; set; }

    private DepartmentOfTheTreasury DepartmentOfTheTreasury
    {
        get => this.departmentOfTheTreasury;
        set
        {
            if (this.departmentOfTheTreasury != null)
            {
                this.departmentOfTheTreasury.ResourcePropertyChange -= DepartmentOfTheTreasury_ResourcePropertyChange;
            }
            this.departmentOfTheTreasury = value;
            if (this.departmentOfTheTreasury != null)
            {
                this.departmentOfTheTreasury.ResourcePropertyChange += DepartmentOfTheTreasury_ResourcePropertyChange;
            }
        }
    }

    private IEndTurnService EndTurnService
    {
        get => this.endTurnService;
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

    /// <summary>
    /// The garrison passed in must not be null, since its Hero and Empire are read right after it
    /// is stored. A previously bound garrison is fully unbound first, so events from two garrisons
    /// never overlap.
    /// </summary>
    public virtual void Bind(IGarrison garrison)
    {
        if (this.Garrison != null)
        {
            Unbind();
        }

        this.Garrison = garrison;

        if (this.Garrison.Hero != null)
        {
            BindHero(this.Garrison.Hero);
        }

        this.DepartmentOfTheTreasury = this.Garrison.Empire.GetAgency<DepartmentOfTheTreasury>();
        this.departmentOfEducation = this.Garrison.Empire.GetAgency<DepartmentOfEducation>();

        IPlayerControllerRepositoryService playerControllerRepositoryService = Game.Services.GetService<IPlayerControllerRepositoryService>();
        // Compares the active player's empire with the garrison's owner. When they differ, the
        // assign, heal, force-shift and immolate controls stay hidden and hero inspection is
        // disabled.
        IsOtherEmpire = playerControllerRepositoryService.ActivePlayerController.Empire != this.Garrison.Empire;

        if (HeroCard.HeroInspectionButton != null)
        {
            HeroCard.HeroInspectionButton.AgeTransform.Enable = !IsOtherEmpire;
        }
    }

    /// <summary>
    /// Refreshes the hero card first, then the buttons, then points the portrait tooltip at the
    /// current GuiHero. With no hero bound, the tooltip keeps whatever it held before.
    /// </summary>
    public override void RefreshContent()
    {
        base.RefreshContent();

        if (this.Garrison == null)
        {
            Diagnostics.LogError("Trying to refresh a LeaderBasePanel without garrison");
            return;
        }

        this.HeroCard.RefreshContent(false);

        RefreshButtons();

        if (this.GuiHero != null)
        {
            AgeTooltip tooltip = this.HeroCard.HeroPortrait.AgeTransform.AgeTooltip;
            if (tooltip != null)
            {
                tooltip.Class = "Unit";
                tooltip.ClientData = this.GuiHero;
                tooltip.Content = this.GuiHero.Title;
            }
        }
    }

    /// <summary>
    /// Tear-down order mirrors Bind: treasury handlers go first, then the hero, and the garrison
    /// last, so no handler fires against a half-cleared panel.
    /// </summary>
    public virtual void Unbind()
    {
        AgeTooltip tooltip = this.HeroCard.HeroPortrait.AgeTransform.AgeTooltip;
        if (tooltip != null)
        {
            tooltip.ClientData = null;
        }

        this.IsOtherEmpire = true;

        this.DepartmentOfTheTreasury = null;
        this.departmentOfEducation = null;

        UnbindHero();

        this.Garrison = null;
    }

    /// <summary>
    /// The per-button refreshes may enable their buttons, so the encounter check must come after
    /// them. During an encounter it forces all four off and picks an assignment tooltip according
    /// to whether the garrison is an army or a city.
    /// </summary>
    protected virtual void RefreshButtons()
    {
        if (this.Garrison == null)
        {
            return;
        }

        RefreshAssignButton();
        RefreshHealButton();
        RefreshForceShiftButton();
        RefreshImmolationButton();
        RefreshImmolated();

        if (this.Garrison.IsInEncounter)
        {
            AssignmentButton.AgeTransform.Enable = false;
            HealButton.AgeTransform.Enable = false;
            ForceShiftButton.AgeTransform.Enable = false;
            ImmolateButton.AgeTransform.Enable = false;

            if (this.Garrison is Army)
            {
                AssignmentButton.AgeTransform.AgeTooltip.Content = "%HeroAssignImpossibleArmyInBattle";
            }
            else if (this.Garrison is City)
            {
                AssignmentButton.AgeTransform.AgeTooltip.Content = "%HeroAssignImpossibleCityInBattle";
            }
        }
    }

    /// <summary>
    /// With a hero present, the button becomes "unassign". It is enabled only if the hero may leave
    /// (CanAssignHeroTo with a null target) and interactions are allowed. Otherwise the tooltip
    /// explains either a siege or the remaining lock turns.
    /// </summary>
    protected virtual void RefreshAssignButton()
    {
        if (AssignmentButton == null || AssignmentLabel == null)
        {
            return;
        }

        AssignmentButton.AgeTransform.Visible = !this.IsOtherEmpire;

        if (Hero != null)
        {
            AssignmentButton.OnActivateMethod = "OnUnassignHeroCB";
            AssignmentLabel.Text = "%HeroUnassignTitle";

            AssignmentButton.AgeTransform.Enable = DepartmentOfEducation.CanAssignHeroTo(Hero, null) && this.interactionsAllowed;
            if (AssignmentButton.AgeTransform.Enable)
            {
                AssignmentButton.AgeTransform.AgeTooltip.Content = "%HeroUnassignDescription";
            }
            else 
            {
                if (DepartmentOfEducation.CheckGarrisonAgainstSiege(Hero, Hero.Garrison))
                {
                    AssignmentButton.AgeTransform.AgeTooltip.Content = "%HeroUnassignImpossibleSiege";
                }
                else
                {
                    int remainingTurns = DepartmentOfEducation.LockedRemainingTurns(Hero);
                    // For example, 3 remaining turns uses the plural format; 1 or 0 uses the
                    // singular one.
                    if (remainingTurns > 1)
                    {
                        AssignmentButton.AgeTransform.AgeTooltip.Content = string.Format(AgeLocalizer.Instance.LocalizeString("%HeroUnassignImpossibleFormatPlural"), remainingTurns.ToString());
                    }
                    else
                    {
                        AssignmentButton.AgeTransform.AgeTooltip.Content = string.Format(AgeLocalizer.Instance.LocalizeString("%HeroUnassignImpossibleFormatSingle"), remainingTurns.ToString());
                    }
                }
            }
        }
        else
        {
            // Without a hero, the button becomes "assign". It is enabled once any hero in the
            // education department can be assigned to this garrison.
            AssignmentLabel.Text = "%HeroAssignTitle";
            AssignmentButton.OnActivateMethod = "OnAssignHeroCB";
            if (this.Garrison is City)
            {
                AssignmentButton.AgeTransform.AgeTooltip.Content = "%HeroAssignAsGovernorDescription";
            }
            else 
            {
                AssignmentButton.AgeTransform.AgeTooltip.Content = "%HeroAssignDescription";
            }

            bool canAssignAnyHero = false;
            if (this.departmentOfEducation != null)
            {
                for (int i = 0; i < this.departmentOfEducation.Heroes.Count; i++)
                {
                    if (!DepartmentOfEducation.CanAssignHeroTo(this.departmentOfEducation.Heroes[i], this.Garrison))
                    {
                        continue;
                    }

                    canAssignAnyHero = true;
                    break;
                }
            }

            AssignmentButton.AgeTransform.Enable = canAssignAnyHero;
            // The reasons are checked in priority order: siege, then an empty or missing hero
            // pool, then no hero currently eligible.
            if (!canAssignAnyHero)
            {
                if (this.departmentOfEducation != null && DepartmentOfEducation.CheckGarrisonAgainstSiege(null, this.Garrison))
                {
                    AssignmentButton.AgeTransform.AgeTooltip.Content = "%HeroAssignImpossibleSiege";
                }
                else if (this.departmentOfEducation == null || this.departmentOfEducation.Heroes.Count == 0)
                {
                    AssignmentButton.AgeTransform.AgeTooltip.Content = "%HeroAssignImpossibleEmptyAcamedyDescription";
                }
                else
                {
                    AssignmentButton.AgeTransform.AgeTooltip.Content = "%HeroAssignImpossibleNoAvailableHeroDescription";
                }
            }
        }

        if (TutorialManager.IsActivated)
        {
            ITutorialService tutorialService = TutorialManager.GetService();
            if (tutorialService != null)
            {
                // The &= can only turn the button off, so the tutorial can block assignment but
                // never enable a button the checks above refused.
                AssignmentButton.AgeTransform.Enable &= tutorialService.GetValue<bool>(TutorialManager.EnableHeroAssignmentKey, true);
            }
        }
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

        IPlayerControllerRepositoryService playerControllerRepositoryService = Game.Services.GetService<IPlayerControllerRepositoryService>();
        // Captured each time the panel opens. Later changes arrive through
        // EndTurnService_GameClientStateChange.
        this.interactionsAllowed = playerControllerRepositoryService.ActivePlayerController.CanSendOrders();
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();

        EndTurnService = Services.GetService<IEndTurnService>();

        // RefreshImmolationButton and RefreshImmolated read this season service, so the game must
        // be loaded before they run with an eligible hero.
        this.seasonService = this.GameService.Game.Services.GetService<ISeasonService>();
    }

    protected override void OnUnloadGame(Cyrotor.Unity.Game.IGame game)
    {
        // Hides the panel before dropping the end-turn subscription, so no refresh runs against
        // the game being unloaded.
        Hide(true);
        EndTurnService = null;
        base.OnUnloadGame(game);
    }

    /// <summary>
    /// Hero is set before GuiHero because the GuiHero setter builds its object from the hero field.
    /// The card is then bound to that GuiHero.
    /// </summary>
    private void BindHero(Unit hero)
    {
        this.Hero = hero;
        this.GuiHero = new GuiHero(hero, null);

        this.HeroCard.Bind(this.guiHero, null, null);
    }

    /// <summary>
    /// The card is released before the hero references are cleared, so it never sees a cleared hero
    /// while still bound.
    /// </summary>
    private void UnbindHero()
    {
        this.HeroCard.Unbind();
        this.GuiHero = null;
        
        this.Hero = null;
    }

    /// <summary>
    /// Only bank account changes matter, since they decide whether heal and force-shift costs are
    /// affordable. Hidden panels skip the work.
    /// </summary>
    private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
    {
        if (!IsVisible)
        {
            return;
        }

        if (e.ResourcePropertyName == SimulationProperties.BankAccount)
        {
            RefreshButtons();
        }
    }

    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        if (!IsVisible || Game == null)
        {
            return;
        }

        IPlayerControllerRepositoryService playerControllerRepositoryService = Game.Services.GetService<IPlayerControllerRepositoryService>();
        bool newState = playerControllerRepositoryService.ActivePlayerController.CanSendOrders();
        // Buttons are refreshed only when the permission actually flips. Losing it also closes any
        // open message panel, such as a pending unassign confirmation.
        if (this.interactionsAllowed != newState)
        {
            this.interactionsAllowed = newState;
            RefreshButtons();
            if (!this.interactionsAllowed && MessagePanel.Instance.IsVisible)
            {
                MessagePanel.Instance.Hide(false);
            }
        }
    }

    /// <summary>
    /// Runs even while the panel is hidden, so the bound hero always tracks the garrison's current
    /// hero.
    /// </summary>
    private void Garrison_HeroChange(object sender, System.EventArgs e)
    {
        if (this.Hero != null)
        {
            UnbindHero();
        }
            
        if (this.Garrison.Hero != null)
        {
            BindHero(this.Garrison.Hero);
        }

        RefreshContent();
    }

    private void Garrison_EncounterChange(object sender, System.EventArgs e)
    {
        if (IsVisible)
        {
            this.RefreshContent();
        }
    }

    private void Hero_Refreshed(object sender)
    {
        if (IsVisible)
        {
            this.RefreshContent();
        }
    }

    private void OnAssignHeroCB(GameObject obj)
    {
        GuiService.Show(typeof(HeroSelectionModalPanel), gameObject, this.Garrison);
    }

    private void OnUnassignHeroCB(GameObject obj)
    {
        MessagePanel.Instance.Show("%HeroUnassignConfirmation", string.Empty, MessagePanelButtons.OkCancel, OnUnassignHeroResult, MessagePanelType.IMPORTANT);
    }

    /// <summary>
    /// Cancel posts nothing, but the panel is refreshed in both cases.
    /// </summary>
    private void OnUnassignHeroResult(object sender, MessagePanelResultEventArgs e)
    {
        MessagePanelResult result = e.Result;
        if (result == MessagePanelResult.Ok)
        {
            // The order is built from the hero's own garrison empire index and GUID, and the
            // response triggers OnOrderResponse.
            OrderChangeHeroAssignment order = new OrderChangeHeroAssignment(Hero.Garrison.Empire.Index, Hero.GUID, GameEntityGUID.Zero);

            Ticket ticket;
            IPlayerControllerRepositoryService playerControllerRepositoryService = Game.Services.GetService<IPlayerControllerRepositoryService>();
            playerControllerRepositoryService.ActivePlayerController.PostOrder(order, out ticket, OnOrderResponse);
        }

        RefreshContent();
    }

    private void OnHealHeroCB(GameObject obj)
    {
        // The button state may be stale, so the wound, instant-heal ability and action point
        // conditions used by RefreshHealButton are checked again before the order is posted.
        if (this.Hero != null && this.Hero.IsWounded() && this.Hero.CheckUnitAbility(UnitAbility.UnitAbilityInstantHeal, -1) && this.Hero.HasEnoughActionPointLeft(1))
        {
            Unit[] units = { this.Hero };
            OrderHealUnits order = new OrderHealUnits(this.Garrison.Empire.Index, units);

            Ticket ticket;
            IPlayerControllerRepositoryService playerControllerRepositoryService = Game.Services.GetService<IPlayerControllerRepositoryService>();
            playerControllerRepositoryService.ActivePlayerController.PostOrder(order, out ticket, OnOrderResponse);
        }
    }

    /// <summary>
    /// Repeats the shifter, season-form and technology checks from RefreshForceShiftButton. It
    /// posts the order and then raises an EventForceShift right away, without waiting for the order
    /// response.
    /// </summary>
    private void OnForceShiftCB(GameObject obj)
    {
        if (this.Hero != null && this.Hero.IsShifter() && this.Hero.IsInCurrentSeasonForm())
        {
            DepartmentOfScience departmentOfScience = this.Hero.Garrison.Empire.GetAgency<DepartmentOfScience>();
            if (departmentOfScience == null || departmentOfScience.GetTechnologyState("TechnologyDefinitionOrbUnlock17WinterShifters") != DepartmentOfScience.ConstructibleElement.State.Researched)
            {
                return;
            }

            GameEntityGUID[] unitGUID = new GameEntityGUID[1] { Hero.GUID };
            OrderForceShiftUnits order = new OrderForceShiftUnits(Garrison.Empire.Index, unitGUID);
            
            Ticket ticket;
            IPlayerControllerRepositoryService playerControllerRepositoryService = Game.Services.GetService<IPlayerControllerRepositoryService>();
            playerControllerRepositoryService.ActivePlayerController.PostOrder(order, out ticket, OnOrderResponse);

            EventForceShift @event = new EventForceShift(Garrison.Empire, 1, true);
            Cyrotor.Unity.Event.IEventService eventService = Services.GetService<Cyrotor.Unity.Event.IEventService>();
            if (eventService != null)
            {
                eventService.Notify(@event);
            }
        }
    }

    /// <summary>
    /// Posts an immolation order only for an immolable hero that is not yet immolated. The faction
    /// and season conditions are enforced only by the button's visibility.
    /// </summary>
    public void OnImmolateCB(GameObject obj)
    {
        if (this.Hero != null && this.Hero.IsImmolableUnit() && !this.Hero.IsAlreadyImmolated())
        {
            GameEntityGUID[] unitGUID = new GameEntityGUID[1] { Hero.GUID };
            OrderImmolateUnits order = new OrderImmolateUnits(Garrison.Empire.Index, unitGUID);

            Ticket ticket;
            IPlayerControllerRepositoryService playerControllerRepositoryService = Game.Services.GetService<IPlayerControllerRepositoryService>();
            playerControllerRepositoryService.ActivePlayerController.PostOrder(order, out ticket, OnOrderResponse);
        }
    }

    /// <summary>
    /// Refreshes once the ticket is raised so that buttons reflect the new hero state.
    /// </summary>
    private void OnOrderResponse(object sender, TicketRaisedEventArgs args)
    {
        if (IsVisible)
        {
            RefreshContent();
        }
    }

    /// <summary>
    /// Starts hidden and disabled, so each failed check leaves the button off. A wounded hero with
    /// the instant-heal ability shows the button and its cost, but it is enabled only with an
    /// action point left, an affordable cost and interactions allowed.
    /// </summary>
    private void RefreshHealButton()
    {
        HealButton.AgeTransform.Visible = false;
        HealButton.AgeTransform.Enable = false;

        if (!this.IsOtherEmpire && this.Hero != null && this.Hero.IsWounded() && this.Hero.CheckUnitAbility(UnitAbility.UnitAbilityInstantHeal,-1))
        {
            StringBuilder stringBuilder = new StringBuilder();
            Unit[] units = { this.Hero };
            var cost = this.DepartmentOfTheTreasury.GetUnitHealCost(units);
            // The cost is formatted twice: a cleaned single-line copy goes into the tooltip text,
            // and the raw formatted string goes into the price label.
            AgeUtils.CleanLine(GuiFormater.FormatCost(this.Garrison.Empire, cost, false, 0, null), ref stringBuilder);

            HealPriceLabel.Text = GuiFormater.FormatCost(this.Garrison.Empire, cost, false, 0, null);
            HealButton.AgeTransform.Visible = true;
            // Lacking an action point takes priority over affordability in the tooltip choice.
            if (!hero.HasEnoughActionPointLeft(1))
            {
                HealButton.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%HealTabNoActionPointDescription") + " : " + stringBuilder;
            }
            else if (this.DepartmentOfTheTreasury.CanAfford(cost))
            {
                HealButton.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%HeroHealFormat").Replace("$Value", stringBuilder.ToString());
                HealButton.AgeTransform.Enable = this.interactionsAllowed;
            }
            else
            {
                HealButton.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%HeroHealCannotAffordDescription") + " : " + stringBuilder;
            }
        }
    }

    /// <summary>
    /// A shifter in its current-season form sees the button only once the empire has researched the
    /// gating technology. The early return leaves it hidden, and affordability plus
    /// interactionsAllowed decide Enable.
    /// </summary>
    private void RefreshForceShiftButton()
    {
        ForceShiftButton.AgeTransform.Visible = false;
        ForceShiftButton.AgeTransform.Enable = false;

        if (!this.IsOtherEmpire && this.Hero != null && this.Hero.IsShifter() && this.Hero.IsInCurrentSeasonForm())
        {
            DepartmentOfScience departmentOfScience = this.Hero.Garrison.Empire.GetAgency<DepartmentOfScience>();
            if (departmentOfScience == null || departmentOfScience.GetTechnologyState("TechnologyDefinitionOrbUnlock17WinterShifters") != DepartmentOfScience.ConstructibleElement.State.Researched)
            {
                return;
            }

            StringBuilder stringBuilder = new StringBuilder();
            Unit[] units = { this.Hero };
            var cost = this.DepartmentOfTheTreasury.GetUnitForceShiftingCost(units);
            AgeUtils.CleanLine(GuiFormater.FormatCost(this.Garrison.Empire, cost, false, 0, null), ref stringBuilder);

            ForceShiftPriceLabel.Text = GuiFormater.FormatCost(this.Garrison.Empire, cost, false, 0, null);
            ForceShiftButton.AgeTransform.Visible = true;
            if (this.DepartmentOfTheTreasury.CanAfford(cost))
            {
                ForceShiftButton.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%HeroForceShiftFormat").Replace("$Value", stringBuilder.ToString());
                ForceShiftButton.AgeTransform.Enable = this.interactionsAllowed;
            }
            else
            {
                ForceShiftButton.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%HeroForceShiftCannotAffordDescription") + " : " + stringBuilder;
            }
        }
    }

    /// <summary>
    /// Requires the empire's faction tag, an immolable hero not yet immolated, and a current season
    /// whose type equals Season.ReadOnlyHeatWave. Any other season leaves the button hidden.
    /// </summary>
    private void RefreshImmolationButton()
    {
        ImmolateButton.AgeTransform.Visible = false;
        ImmolateButton.AgeTransform.Enable = false;

        if (!this.IsOtherEmpire && this.Hero != null && this.Hero.Garrison.Empire.SimulationObject.Tags.Contains("FactionTraitBrokenLordsHeatWave") && this.Hero.IsImmolableUnit() && !this.Hero.IsAlreadyImmolated()) 
        {
            Season season = this.seasonService.GetCurrentSeason();
            if (season.SeasonDefinition.SeasonType != Season.ReadOnlyHeatWave)
            {
                return;
            }

            ImmolateButton.AgeTransform.Visible = true;
            ImmolateButton.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%HeroImmolateTooltip");
            ImmolateButton.AgeTransform.Enable = this.interactionsAllowed;
        }
    }

    /// <summary>
    /// Uses the same conditions as RefreshImmolationButton with the immolated test inverted. The
    /// marker therefore shows after immolation during that season, in place of the button.
    /// </summary>
    private void RefreshImmolated()
    {
        Immolated.Visible = false;

        if (!this.IsOtherEmpire && this.Hero != null && this.Hero.Garrison.Empire.SimulationObject.Tags.Contains("FactionTraitBrokenLordsHeatWave") && this.Hero.IsImmolableUnit() && this.Hero.IsAlreadyImmolated())
        {
            Season season = this.seasonService.GetCurrentSeason();
            if (season.SeasonDefinition.SeasonType != Season.ReadOnlyHeatWave)
            {
                return;
            }

            Immolated.Visible = true;
            Immolated.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%HeroImmolatedTooltip");
        }
    }
}
