/*
 * Shows the empire's heroes whose infiltration is ongoing or complete, lets the player pick one as
 * the selected spy, and keeps the action panel, unassign button and lock indicator in step with
 * that choice. Bind subscribes to infiltration collection changes and OnLoadGame subscribes to
 * end-turn state changes; both handlers only set NeedRefresh, and the refresh loop enabled in
 * OnLoad then rebuilds the table through RefreshContent. Selection comes from an OnShow parameter,
 * from RefreshContent's fallback to the first infiltrated spy, or from a card toggle, and
 * EnforceRadio applies it to the cards and panels. Orders go through the active player controller,
 * and the screen stays disabled until OnOrderResponse re-enables it and asks for another refresh.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cyrotor.Unity.Game.Orders;
using UnityEngine;

public class GameEspionageScreen : GuiPlayerControllerScreen
{
    /// <summary>
    /// Sets the base-screen behaviour flags once, before any of the load or show coroutines run.
    /// </summary>
    public GameEspionageScreen()
    {
        this.EnableCaptureBackgroundOnShow = true;
        this.EnableMenuAudioLayer = true;
        this.EnableNavigation = true;
    }

    public AgeTransform ActiveSpiesGroup;
    public AgeControlScrollView ActiveSpiesScrollview;

    public AgeTransform ActiveSpiesTable;

    public Transform SpyCardPrefab;

    public AgePrimitiveLabel NoSpiesLabel;

    public AgeControlButton AssignSpyButton;

    public AgeControlButton UnassignSpyButton;

    public AgeControlButton VisibleForeignCitiesButton;

    public AgePrimitiveImage UnassignLockSymbol;

    public AgePrimitiveLabel UnassignLockValue;

    private IEndTurnService endTurnService;

    private IDownloadableContentService downloadableContentService;

    private DepartmentOfIntelligence departmentOfIntelligence;

    private DepartmentOfEducation departmentOfEducation;

    private AgeTransform.RefreshTableItem<Unit> spyRefreshDelegate;

    private System.Collections.Generic.List<Unit> spiesList = new System.Collections.Generic.List<Unit>();

    public Unit SelectedSpy { get; private set; }

    public Unit SelectedHero { get; private set; }

    /// <summary>
    /// Setting this property moves the state-change handler from the old service to the new one.
    /// Assigning the same service again therefore leaves exactly one subscription, and assigning
    /// null during unload detaches the handler.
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

    /// <summary>
    /// Must run before RefreshContent, which uses both departments without checking for null. The
    /// intelligence subscription made here is removed again in Unbind.
    /// </summary>
    public override void Bind(Empire empire)
    {
        if (empire == null)
        {
            throw new ArgumentNullException("empire");
        }
        base.Bind(empire);
        this.departmentOfIntelligence = this.Empire.GetAgency<DepartmentOfIntelligence>();
        if (this.departmentOfIntelligence != null)
        {
            this.departmentOfIntelligence.InfiltrationProcessCollectionChange += this.DepartmentOfIntelligence_InfiltrationProcessCollectionChange;
        }
        this.departmentOfEducation = this.Empire.GetAgency<DepartmentOfEducation>();
        this.NeedRefresh = true;
    }

    /// <summary>
    /// A right-click pressed this frame is first offered to the notification list. If the list does
    /// not consume it, or for any other cancel, the screen switches to the world screen. Either way
    /// the method returns true.
    /// </summary>
    public override bool HandleCancelRequest()
    {
        bool onRightClickResult = false;
        if (Input.GetMouseButtonDown(1))
        {
            onRightClickResult = this.GuiService.GetGuiPanel<NotificationListPanel>().HandleRightClick();
        }
        if (!onRightClickResult)
        {
            this.GuiService.GetGuiPanel<GameWorldScreen>().Show(new object[0]);
            onRightClickResult = true;
        }
        return onRightClickResult;
    }

    public override void RefreshContent()
    {
        base.RefreshContent();
        // The list is rebuilt from scratch on every refresh, so a hero whose infiltration ended
        // simply drops out.
        this.spiesList.Clear();
        foreach (Unit hero in this.departmentOfEducation.Heroes)
        {
            InfiltrationProcessus.InfiltrationState infiltrationState = this.departmentOfIntelligence.GetHeroInfiltrationProcessusState(hero.GUID);
            if (infiltrationState == InfiltrationProcessus.InfiltrationState.OnGoing || infiltrationState == InfiltrationProcessus.InfiltrationState.Infiltrated)
            {
                this.spiesList.Add(hero);
            }
        }
        // Sorting by GUID keeps the card order stable between refreshes, whatever order the heroes
        // arrive in. For example, heroes with GUIDs 9, 4 and 7 always show as 4, 7, 9.
        this.spiesList.Sort((Unit hero1, Unit hero2) => hero1.GUID.CompareTo(hero2.GUID));
        // The height is reset before the cards are reserved and arranged, so the arrangement
        // starts from zero rather than from the previous refresh's height.
        this.ActiveSpiesTable.Height = 0f;
        this.ActiveSpiesTable.ReserveChildren(this.spiesList.Count, this.SpyCardPrefab, "SpyCard");
        this.ActiveSpiesTable.RefreshChildrenIList(this.spiesList, this.spyRefreshDelegate, true, false);
        this.ActiveSpiesTable.ArrangeChildren();

        this.NoSpiesLabel.AgeTransform.Visible = spiesList.Count == 0;

        // A selected spy that is no longer listed is cleared. A null selection is never in the
        // list, so it also stays null here.
        if (!this.spiesList.Contains(this.SelectedSpy))
        {
            this.SelectedSpy = null;
        }
        // The fallback takes the first Infiltrated spy in GUID order; a spy that is still OnGoing
        // is never chosen automatically. For [A OnGoing, B Infiltrated, C Infiltrated] it picks B,
        // and setting j to Count ends the loop. With no infiltrated spy the selection stays null.
        if (this.SelectedSpy == null)
        {
            for (int j = 0; j < this.spiesList.Count; j++)
            {
                InfiltrationProcessus.InfiltrationState state = this.departmentOfIntelligence.GetHeroInfiltrationProcessusState(this.spiesList[j].GUID);
                if (state == InfiltrationProcessus.InfiltrationState.Infiltrated)
                {
                    this.SelectedSpy = this.spiesList[j];
                    j = this.spiesList.Count;
                }
            }
        }
        this.EnforceRadio();
    }

    /// <summary>
    /// The education reference is dropped first; the intelligence handler is detached only if a
    /// department was bound.
    /// </summary>
    public override void Unbind()
    {
        this.departmentOfEducation = null;
        if (this.departmentOfIntelligence != null)
        {
            this.departmentOfIntelligence.InfiltrationProcessCollectionChange -= this.DepartmentOfIntelligence_InfiltrationProcessCollectionChange;
            this.departmentOfIntelligence = null;
        }
        base.Unbind();
    }

    protected override IEnumerator OnInitialize()
    {
        yield return base.OnInitialize();
        // OnShow reads this service without a null check, so initialization has to finish before
        // the screen is shown.
        downloadableContentService = Services.GetService<IDownloadableContentService>();
    }

    protected override IEnumerator OnHide(bool instant)
    {
        // Clearing NeedRefresh keeps the refresh loop from rebuilding the table while the screen
        // is hidden. The action panel that OnShow opened is hidden along with it.
        this.NeedRefresh = false;
        this.GuiService.Hide(typeof(EspionageActionPanel));
        this.GuiService.GetGuiPanel<ControlBanner>().OnHideScreen(GameScreenType.Espionage);
        yield return base.OnHide(instant);
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        // With the refresh loop on, setting NeedRefresh from the event handlers is enough to
        // trigger a rebuild.
        base.UseRefreshLoop = true;

        // Align buttons
        ButtonAligner[] buttonAligners = GetComponentsInChildren<ButtonAligner>();
        for (int i = 0; i < buttonAligners.Length; i++)
        {
            buttonAligners[i].Align();
        }
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        this.EndTurnService = Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();
        // The delegate is cached once per game so every refresh hands the same instance to
        // RefreshChildrenIList.
        this.spyRefreshDelegate = this.SpyRefresh;
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

        // If the content is not shared, the screen hides itself and stops here, before any banner
        // or panel is shown.
        if (!downloadableContentService.IsShared(DownloadableContent11.ReadOnlyName))
        {
            this.Hide(false);
            yield break;
        }

        this.GuiService.GetGuiPanel<ControlBanner>().OnShowScreen(GameScreenType.Espionage);
        this.GuiService.Show(typeof(EmpireBannerPanel), new object[]
        {
            EmpireBannerPanel.Full
        });
        this.GuiService.Show(typeof(EspionageActionPanel), new object[0]);
        // This runs before the selection is set, so modal panels are already closed if orders
        // cannot be sent.
        this.CheckInteractionAllowance();
        // Clearing SelectedHero drops any hero picked for a new infiltration during an earlier
        // visit.
        this.SelectedHero = null;
        // A Unit passed as the first parameter preselects that spy. Otherwise RefreshContent falls
        // back to the first infiltrated spy.
        if (parameters.Length > 0 && parameters[0] is Unit)
        {
            this.SelectedSpy = (parameters[0] as Unit);
        }
        else
        {
            this.SelectedSpy = null;
        }
        this.ActiveSpiesScrollview.ResetUp();
        this.RefreshContent();
    }


    /// <summary>
    /// The screen is hidden instantly and unbound, and then the delegate is dropped. Nulling the
    /// service detaches its state-change handler.
    /// </summary>
    protected override void OnUnloadGame(Cyrotor.Unity.Game.IGame game)
    {
        this.Hide(true);
        this.Unbind();
        this.spyRefreshDelegate = null;
        this.EndTurnService = null;
        base.OnUnloadGame(game);
    }

    /// <summary>
    /// Does nothing when there is no player controller. When orders cannot be sent, the spy list is
    /// disabled and drawn at half opacity, the action panel is disabled, and the hero-selection and
    /// foreign-cities modals are closed.
    /// </summary>
    private void CheckInteractionAllowance()
    {
        if (this.PlayerController != null)
        {
            bool allow = this.PlayerController.CanSendOrders();
            this.ActiveSpiesGroup.Enable = allow;
            this.ActiveSpiesGroup.Alpha = ((!allow) ? 0.5f : 1f);

            this.GuiService.GetGuiPanel<EspionageActionPanel>().EnableInteraction(allow);

            if (!allow)
            {
                HeroSelectionModalPanel heroSelectionModalPanel = this.GuiService.GetGuiPanel<HeroSelectionModalPanel>();
                if (heroSelectionModalPanel.IsVisible)
                {
                    heroSelectionModalPanel.Hide(false);
                }
                ForeignCitiesModalPanel foreignCitiesModalPanel = this.GuiService.GetGuiPanel<ForeignCitiesModalPanel>();
                if (foreignCitiesModalPanel.IsVisible)
                {
                    foreignCitiesModalPanel.Hide(false);
                }
            }
        }
    }

    private void DepartmentOfIntelligence_InfiltrationProcessCollectionChange(object sender, CollectionChangeEventArgs e)
    {
        this.NeedRefresh = true;
    }

    /// <summary>
    /// A client state change can both alter the data and change whether orders may be sent, so both
    /// are refreshed.
    /// </summary>
    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        this.NeedRefresh = true;
        this.CheckInteractionAllowance();
    }

    /// <summary>
    /// Only cards that are visible and not fully transparent have their toggle set, and exactly one
    /// card, the selected spy's, ends up on.
    /// </summary>
    private void EnforceRadio()
    {
        for (int j = 0; j < this.ActiveSpiesTable.GetChildren().Count; j++)
        {
            AgeTransform ageTransform = this.ActiveSpiesTable.GetChildren()[j];
            if (ageTransform.Visible && ageTransform.Alpha > 0f)
            {
                SpyCard spyCard = ageTransform.GetComponent<SpyCard>();
                spyCard.HeroCard.HeroToggle.State = (spyCard.Spy == this.SelectedSpy);
            }
        }
        // The unassign checks run in order, and each later check can only disable the button or
        // replace the tooltip. No selection or an OnGoing spy leaves the button disabled with its
        // own tooltip. An infiltrated spy enables it, unless the spy is locked or the department
        // refuses.
        bool canUnassignSpy = false;
        this.UnassignLockSymbol.AgeTransform.Visible = false;
        this.UnassignLockValue.AgeTransform.Visible = false;
        AgeTooltip ageTooltip = this.UnassignSpyButton.AgeTransform.AgeTooltip;
        if (ageTooltip != null)
        {
            ageTooltip.Content = "%EspionageUnassignSpyNoSelectionDescription";
        }

        if (this.SelectedSpy != null)
        {
            InfiltrationProcessus.InfiltrationState heroInfiltrationProcessusState = this.departmentOfIntelligence.GetHeroInfiltrationProcessusState(this.SelectedSpy.GUID);
            if (heroInfiltrationProcessusState == InfiltrationProcessus.InfiltrationState.Infiltrated)
            {
                canUnassignSpy = true;
                if (ageTooltip != null)
                {
                    ageTooltip.Content = "%EspionageUnassignSpyDescription";
                }
            }
            else if (heroInfiltrationProcessusState == InfiltrationProcessus.InfiltrationState.OnGoing && ageTooltip != null)
            {
                ageTooltip.Content = "%EspionageUnassignSpyInfiltratingDescription";
            }
        }
        // A locked spy shows the lock symbol and the remaining turns, and uses the plural text for
        // more than one turn. For 3 turns the value label shows 3 and the plural text is filled
        // with 3. For 1 turn the single text is used.
        if (canUnassignSpy && DepartmentOfEducation.IsLocked(this.SelectedSpy))
        {
            this.UnassignLockSymbol.AgeTransform.Visible = true;
            this.UnassignLockValue.AgeTransform.Visible = true;
            int lockedRemainingTurns = DepartmentOfEducation.LockedRemainingTurns(this.SelectedSpy);
            this.UnassignLockValue.Text = GuiFormater.FormatGui(lockedRemainingTurns);
            if (ageTooltip != null)
            {
                if (lockedRemainingTurns > 1)
                {
                    ageTooltip.Content = string.Format(AgeLocalizer.Instance.LocalizeString("%EspionageUnassignSpyLockedPluralDescription"), lockedRemainingTurns);
                }
                else
                {
                    ageTooltip.Content = string.Format(AgeLocalizer.Instance.LocalizeString("%EspionageUnassignSpyLockedSingleDescription"), lockedRemainingTurns);
                }
            }
            canUnassignSpy = false;
        }
        // Reached only for an infiltrated, unlocked spy.
        if (canUnassignSpy && !this.departmentOfIntelligence.CanUnassignSpy(this.SelectedSpy))
        {
            canUnassignSpy = false;
            if (ageTooltip != null)
            {
                ageTooltip.Content = "%EspionageUnassignSpyWhileSiegedDescription";
            }
        }
        this.UnassignSpyButton.AgeTransform.Enable = canUnassignSpy;

        var espionageActionPanel = this.GuiService.GetGuiPanel<EspionageActionPanel>();
        if (this.SelectedSpy != null)
        {
            IGarrison garrison;
            InfiltrationProcessus.InfiltrationState infiltrationState;
            this.departmentOfIntelligence.TryGetGarrisonForSpy(this.SelectedSpy, out garrison, out infiltrationState);
            // Any non-zero state binds the action panel. "as City" passes null when the garrison
            // is not a city.
            if (infiltrationState != 0)
            {
                espionageActionPanel.Bind(garrison as City, this.SelectedSpy, this.Empire);
                espionageActionPanel.RefreshContent();
            }
            else
            {
                espionageActionPanel.Unbind();
            }
        }
        else
        {
            espionageActionPanel.Unbind();
        }
    }

    /// <summary>
    /// Opens hero selection with this screen's game object as the first parameter.
    /// </summary>
    private void OnAssignSpyCB(GameObject obj)
    {
        this.GuiService.Show(typeof(HeroSelectionModalPanel), new object[]
        {
            base.gameObject,
            null,
            true
        });
    }

    private void OnVisibleForeignCitiesCB(GameObject obj)
    {
        this.GuiService.Show(typeof(ForeignCitiesModalPanel), new object[0]);
    }

    private void OnCloseCB(GameObject obj)
    {
        this.HandleCancelRequest();
    }

    /// <summary>
    /// The whole screen is disabled until OnOrderResponse runs. SelectedHero is cleared right after
    /// posting, so a later pick starts fresh.
    /// </summary>
    private void OnForeignCitySelected(City city)
    {
        IGameService gameService = Services.GetService<IGameService>();
        IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
        base.AgeTransform.Enable = false;
        Ticket ticket;
        OrderToggleInfiltration order = new OrderToggleInfiltration(base.Empire.Index, this.SelectedHero.GUID, city.GUID, false, true);
        playerControllerRepositoryService.ActivePlayerController.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(OnOrderResponse));
        this.SelectedHero = null;
    }

    /// <summary>
    /// The matching card becomes the selection even if its toggle was just switched off.
    /// EnforceRadio then switches it back on, so clicking the selected card keeps it selected.
    /// </summary>
    private void OnHeroToggle(GameObject obj)
    {
        AgeControlToggle ageControlToggle = obj.GetComponent<AgeControlToggle>();
        for (int j = 0; j < this.ActiveSpiesTable.GetChildren().Count; j++)
        {
            SpyCard spyCard = this.ActiveSpiesTable.GetChildren()[j].GetComponent<SpyCard>();
            if (spyCard.HeroCard.HeroToggle == ageControlToggle)
            {
                this.SelectedSpy = spyCard.Spy;
            }
        }
        this.EnforceRadio();
    }

    /// <summary>
    /// Without a selected spy the click does nothing. Otherwise the order waits for the player to
    /// confirm.
    /// </summary>
    private void OnUnassignSpyCB(GameObject obj)
    {
        if (this.SelectedSpy == null)
        {
            return;
        }
        MessagePanel.Instance.Show("%UnassignSpyConfirmMessage", string.Empty, MessagePanelButtons.YesNo, new MessagePanel.EventHandler(this.OnUnassignConfirmed), MessagePanelType.WARNING, new MessagePanelButton[0]);
    }

    /// <summary>
    /// Re-enables the screen and requests a refresh whatever the order's outcome.
    /// </summary>
    private void OnOrderResponse(object sender, TicketRaisedEventArgs args)
    {
        base.AgeTransform.Enable = true;
        this.NeedRefresh = true;
    }

    private void OnUnassignConfirmed(object sender, MessagePanelResultEventArgs e)
    {
        // Any answer other than Yes leaves the screen and the selection unchanged.
        if (e.Result == MessagePanelResult.Yes)
        {
            IGameService gameService = Services.GetService<IGameService>();
            IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
            base.AgeTransform.Enable = false;
            Ticket ticket;
            OrderChangeHeroAssignment order = new OrderChangeHeroAssignment(base.Empire.Index, this.SelectedSpy.GUID, GameEntityGUID.Zero);
            playerControllerRepositoryService.ActivePlayerController.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(OnOrderResponse));
        }
    }

    /// <summary>
    /// The action panel is blocked for half a second before the foreign-cities modal opens. The
    /// modal receives this screen's game object and the current SelectedHero.
    /// </summary>
    private IEnumerator DeferredShowForeignCitiesPanel()
    {
        this.GuiService.GetGuiPanel<EspionageActionPanel>().EnableInteraction(false);
        yield return new WaitForSeconds(0.5f);
        this.GuiService.GetGuiPanel<EspionageActionPanel>().EnableInteraction(true);
        this.GuiService.Show(typeof(ForeignCitiesModalPanel), new object[]
        {
            base.gameObject,
            this.SelectedHero
        });
    }

    /// <summary>
    /// Called once for each reserved table item with the matching spy. It binds the card to the
    /// spy, this empire and this screen's game object, then redraws it.
    /// </summary>
    private void SpyRefresh(AgeTransform tableitem, Unit hero, int index)
    {
        SpyCard spyCard = tableitem.GetComponent<SpyCard>();
        spyCard.Bind(hero, this.Empire, base.gameObject);
        spyCard.RefreshContent();
    }

    /// <summary>
    /// Stores the chosen hero for OnForeignCitySelected and opens the city choice through the
    /// delayed coroutine.
    /// </summary>
    private void ValidateHeroChoice(Unit hero)
    {
        this.SelectedHero = hero;
        base.StartCoroutine(this.DeferredShowForeignCitiesPanel());
    }
}
