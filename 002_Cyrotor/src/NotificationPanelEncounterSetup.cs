/*
 * Drives the pre-battle setup dialog for the player's side of an encounter. OnShow loads the first
 * player contender's strategy and participation mode into the toggles, enables controls only while
 * the allied side is still in setup, decides whether retreat is possible, and starts a countdown
 * tied to the setup phase. Participation toggles post orders at once for every allied garrison.
 * The strategy choice is kept in selectedGlobalStrategy and only posted by ApplyGlobalStrategy
 * when the fight is confirmed. Fight, retreat and show-location set pauseCountdown and hide the
 * panel; the countdown hides it itself if time runs out.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public class NotificationPanelEncounterSetup : NotificationPanelEncounterBase
{
    public AgeTransform NotificationTimer;
    public AgePrimitiveArc NotificationTimerArc;

    public AgeControlToggle OffensiveToggle;
    public AgeControlToggle DefensiveToggle;
    public AgeControlToggle HoldPositionToggle;

    public AgeControlToggle ManualToggle;
    public AgeControlToggle SpectatorToggle;
    public AgeControlToggle AutoToggle;

    public AgeControlButton ReadyToFightButton;
    public AgeControlButton RetreatButton;
    public AgeControlButton ShowLocationButton;

    public AgePrimitiveLabel WaitingLabel;

    /// <summary>
    /// Strategy name chosen in the panel; it reaches the contenders only when the fight is
    /// confirmed.
    /// </summary>
    StaticString selectedGlobalStrategy;
    /// <summary>
    /// Sent with each ready order in OnFightCB. The participation toggle callbacks keep it in step
    /// with the orders they post.
    /// </summary>
    EncounterOptionChoice selectedParticipationMode;
    /// <summary>
    /// Set by each action that hides the panel, so RunCountdown stops on its next frame instead of
    /// hiding the panel again. Cleared in OnShow before a new countdown starts.
    /// </summary>
    bool pauseCountdown;

    #region NotificationPanelEncounterBase overrides

    public override AgeControlButton DefaultAcceptationButton
    {
        get
        {
            // Falls back to the base button unless ready-to-fight exists and is both enabled and
            // visible, so a read-only panel never reports it as the default action.
            if (this.ReadyToFightButton != null
                && this.ReadyToFightButton.AgeTransform != null
                && this.ReadyToFightButton.AgeTransform.Enable
                && this.ReadyToFightButton.AgeTransform.Visible)
            {
                return this.ReadyToFightButton;
            }

            return base.DefaultAcceptationButton;
        }
    }

    #endregion

    #region NotificationPanelEncounterBase overrides

    protected override bool ReadOnly
    {
        get
        {
            // Editable only while the first allied garrison's contender is still in the Setup
            // state. A null or empty allied list counts as read-only.
            return this.AlliedGuiGarrisons == null || this.AlliedGuiGarrisons.Count == 0 || this.AlliedGuiGarrisons[0].Contender.ContenderState != ContenderState.Setup;
        }
    }

    #endregion

    #region NotificationPanelBase overrides

    public override void RefreshContent()
    {
        base.RefreshContent();
    }

    #endregion

    #region GuiBehaviour overrides
    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

        // Instant encounters skip the setup dialog, and the panel hides at once.
        if (this.Encounter != null && this.Encounter.Instant)
        {
            Hide(true);
            yield break;
        }

        this.AgeTransform.Enable = true;

        // In read-only mode the ready button is swapped for the waiting label.
        this.ReadyToFightButton.AgeTransform.Visible  = !this.ReadOnly;
        this.WaitingLabel.AgeTransform.Visible        =  this.ReadOnly;

        this.OffensiveToggle.AgeTransform.Enable = !this.ReadOnly;
        this.DefensiveToggle.AgeTransform.Enable = !this.ReadOnly;
        this.HoldPositionToggle.AgeTransform.Enable = !this.ReadOnly;
        this.RetreatButton.AgeTransform.Enable = !this.ReadOnly;

        // Manual and spectator modes need at least one allied hero or unit. NoSailsDifferences
        // must also find every contender matching the first on being naval or not.
        bool enableManual = HasAtLeastOneAlliedUnit() && NoSailsDifferences();

        // && binds before ?:, so these toggles are enabled only when the panel is editable, there
        // is at least one allied garrison and enableManual holds.
        this.ManualToggle.AgeTransform.Enable    = !this.ReadOnly && this.AlliedGuiGarrisons.Count > 0 ? enableManual : false;
        this.SpectatorToggle.AgeTransform.Enable    = !this.ReadOnly && this.AlliedGuiGarrisons.Count > 0 ? enableManual : false;
        this.AutoToggle.AgeTransform.Enable      = !this.ReadOnly;

        this.NotificationTimer.Visible = false;
        if (this.Encounter != null)
        {
            // The timer is shown and a countdown started only when the setup phase ends later than
            // the current game time.
            if (this.Encounter.SetupPhaseTime.EndTime > global::Game.Time)
            {
                this.pauseCountdown = false;
                this.NotificationTimer.Visible = true;
                StartCoroutine(this.RunCountdown());
            }
        }

        // The panel starts from the first player contender's current strategy. A name matching
        // none of the three leaves every strategy toggle off.
        this.selectedGlobalStrategy = GetFirstPlayerContender().Strategy;

        this.OffensiveToggle.State = (this.selectedGlobalStrategy == "BattleTargetingStrategyOffense");
        this.DefensiveToggle.State = (this.selectedGlobalStrategy == "BattleTargetingStrategyDefense");
        this.HoldPositionToggle.State = (this.selectedGlobalStrategy == "BattleTargetingStrategyHoldPosition");

        this.selectedParticipationMode = GetFirstPlayerContender().ContenderEncounterOptionChoice;

        this.ManualToggle.State    = (this.selectedParticipationMode == EncounterOptionChoice.Manual);
        this.SpectatorToggle.State    = (this.selectedParticipationMode == EncounterOptionChoice.Spectator);
        this.AutoToggle.State      = (this.selectedParticipationMode == EncounterOptionChoice.Simulated);

        // An attacking side cannot retreat. The show-location button is shifted left by half its
        // width when it stands alone, and right by a third of its width when the retreat button is
        // also shown.
        if (this.AlliedGuiGarrisons[0].IsAttacking)
        {
            this.RetreatButton.AgeTransform.Visible = false;
            this.ShowLocationButton.AgeTransform.PixelOffsetLeft = -this.ShowLocationButton.AgeTransform.Width/2.0f;
        }
        else
        {
            this.RetreatButton.AgeTransform.Visible = true;
            this.ShowLocationButton.AgeTransform.PixelOffsetLeft = this.ShowLocationButton.AgeTransform.Width / 3.0f;
        }


        // Only armies can retreat. Any other garrison type, or no garrison, disables the button
        // with the not-an-army tooltip.
        Garrison garrison = this.AlliedGuiGarrisons[0].TryGetGarrison();
        if(garrison is Army)
        {
            Army army = (garrison as Army);

            bool isBesieging = army.SimulationObject.Tags.Contains(DepartmentOfTheInterior.ArmyStatusBesiegerDescriptorName);

            bool beingBesieged = false;
            IWorldPositionningService worldPositionService = this.Game.Services.GetService<IWorldPositionningService>();
            Diagnostics.Assert(worldPositionService != null);
            District district = worldPositionService.GetDistrict(army.WorldPosition);
            // The army counts as besieged when it stands in a district whose city has a besieging
            // empire.
            beingBesieged = district != null && district.City.BesiegingEmpire != null;

            // Retreat needs action points left and none of pillaging, dismantling a device,
            // besieging or being besieged. Even then it stays disabled in read-only mode.
            if (this.AlliedGuiGarrisons[0].HasActionPointsLeft && army.IsPillaging == false && army.IsDismantlingDevice == false && isBesieging == false && beingBesieged == false)
            {
                RetreatButton.AgeTransform.Enable = !this.ReadOnly;
                RetreatButton.AgeTransform.AgeTooltip.Content = "%NotificationEncounterRetreatDescription";
            }
            else
            {
                RetreatButton.AgeTransform.Enable = false;
                // When several blockers apply, the tooltip names the first in this order:
                // besieged, besieging, pillaging, dismantling, then no action points.
                if (beingBesieged)
                    RetreatButton.AgeTransform.AgeTooltip.Content = "%NotificationEncounterRetreatBesiegedDescription";
                else if (isBesieging)
                    RetreatButton.AgeTransform.AgeTooltip.Content = "%NotificationEncounterRetreatBesiegingDescription";
                else if (army.IsPillaging)
                    RetreatButton.AgeTransform.AgeTooltip.Content = "%NotificationEncounterRetreatPillagingDescription";
                else if (army.IsDismantlingDevice)
                    RetreatButton.AgeTransform.AgeTooltip.Content = "%NotificationEncounterRetreatDismantlingDeviceDescription";
                else
                    RetreatButton.AgeTransform.AgeTooltip.Content = "%NotificationEncounterRetreatNoActionPointLeftDescription";

            }
        }
        else
        {
            RetreatButton.AgeTransform.Enable = false;
            RetreatButton.AgeTransform.AgeTooltip.Content = "%NotificationEncounterRetreatNotAnArmyDescription";
        }

        // During the tutorial, until the auto-battle tutorial technology is researched, manual
        // mode is forced through OnToggleManualCB. That call posts manual orders, and the auto and
        // spectator toggles are switched off on top of their earlier conditions.
        if (TutorialManager.IsActivated)
        {
            DepartmentOfScience departOfScience = this.playerControllerRepositoryService.ActivePlayerController.Empire.GetAgency<DepartmentOfScience>();
            Diagnostics.Assert(departOfScience != null);

            bool hasTechnology = departOfScience.GetTechnologyState("TechnologyDefinitionTutorialUnlockAutoBattle") == DepartmentOfScience.ConstructibleElement.State.Researched;
            if (hasTechnology == false)
                OnToggleManualCB(null);

            AutoToggle.AgeTransform.Enable &= hasTechnology;
            SpectatorToggle.AgeTransform.Enable &= hasTechnology;
        }
    }

    protected override IEnumerator OnHide(bool instant)
    {
        yield return base.OnHide(instant);
    }
    #endregion

    #region NotificationPanelEncounterBase overrides

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        // With the dismiss button hidden, the panel is left to close through fight, retreat, show
        // location or the countdown.
        this.dismissButton.AgeTransform.Visible = false;
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
    }

    protected override void OnUnloadGame(IGame game)
    {
        base.OnUnloadGame(game);
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Strategy toggles only change local state. No order is posted until OnFightCB calls
    /// ApplyGlobalStrategy.
    /// </summary>
    private void OnToggleOffensiveCB(GameObject obj)
    {
        this.OffensiveToggle.State = true;
        this.DefensiveToggle.State = false;
        this.HoldPositionToggle.State = false;
        this.selectedGlobalStrategy = "BattleTargetingStrategyOffense";
    }

    private void OnToggleDefensiveCB(GameObject obj)
    {
        this.OffensiveToggle.State = false;
        this.DefensiveToggle.State = true;
        this.HoldPositionToggle.State = false;
        this.selectedGlobalStrategy = "BattleTargetingStrategyDefense";
    }

    private void OnToggleHoldPositionCB(GameObject obj)
    {
        this.OffensiveToggle.State = false;
        this.DefensiveToggle.State = false;
        this.HoldPositionToggle.State = true;
        this.selectedGlobalStrategy = "BattleTargetingStrategyHoldPosition";
    }

    /// <summary>
    /// Unlike the strategy toggles, each participation toggle posts one change order per allied
    /// garrison immediately. obj defaults to null so OnShow can call this directly.
    /// </summary>
    private void OnToggleManualCB(GameObject obj = null)
    {
        this.ManualToggle.State    = true;
        this.SpectatorToggle.State      = false;
        this.AutoToggle.State      = false;

        for (int i = 0; i < this.AlliedGuiGarrisons.Count; i++)
        {
            OrderChangeContenderEncounterOption order = new OrderChangeContenderEncounterOption(this.Encounter.GUID, this.AlliedGuiGarrisons[i].GUID, EncounterOptionChoice.Manual);
            this.playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
        }
        this.selectedParticipationMode = EncounterOptionChoice.Manual;
    }

    private void OnToggleSpectatorCB(GameObject obj = null)
    {
        this.ManualToggle.State = false;
        this.SpectatorToggle.State = true;
        this.AutoToggle.State = false;

        for (int i = 0; i < this.AlliedGuiGarrisons.Count; i++)
        {
            OrderChangeContenderEncounterOption order = new OrderChangeContenderEncounterOption(this.Encounter.GUID, this.AlliedGuiGarrisons[i].GUID, EncounterOptionChoice.Spectator);
            this.playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
        }
        this.selectedParticipationMode = EncounterOptionChoice.Spectator;
    }

    private void OnToggleAutoCB(GameObject obj = null)
    {
        this.ManualToggle.State    = false;
        this.SpectatorToggle.State      = false;
        this.AutoToggle.State      = true;

        for (int i = 0; i < this.AlliedGuiGarrisons.Count; i++)
        {
            OrderChangeContenderEncounterOption order = new OrderChangeContenderEncounterOption(this.Encounter.GUID, this.AlliedGuiGarrisons[i].GUID, EncounterOptionChoice.Simulated);
            this.playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
        }
        this.selectedParticipationMode = EncounterOptionChoice.Simulated;
    }

    /// <summary>
    /// The panel is disabled before any order goes out. Strategy orders are posted before the ready
    /// orders, and each ready order carries the selected participation mode with retreat set to
    /// false.
    /// </summary>
    private void OnFightCB(GameObject obj = null)
    {
        this.AgeTransform.Enable = false;
        this.ApplyGlobalStrategy();

        for (int i = 0; i < this.AlliedGuiGarrisons.Count; i++)
        {
            OrderReadyForDeployment order = new OrderReadyForDeployment(this.Encounter.GUID, this.AlliedGuiGarrisons[i].GUID, this.selectedParticipationMode, false);
            this.playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
        }
        // Stops the countdown. A coroutine then waits for the battle to leave setup and centres
        // the view on it.
        this.pauseCountdown = true;
        Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, this.TryToFocusOnEncounter(this.Encounter));
        this.Hide(false);
    }

    /// <summary>
    /// Retreat ignores the selected strategy and mode: each allied garrison is declared ready as
    /// Simulated with the retreat flag set.
    /// </summary>
    private void OnRetreatCB(GameObject obj = null)
    {
        this.AgeTransform.Enable = false;

        for (int i = 0; i < this.AlliedGuiGarrisons.Count; i++)
        {
            OrderReadyForDeployment order = new OrderReadyForDeployment(this.Encounter.GUID, this.AlliedGuiGarrisons[i].GUID, EncounterOptionChoice.Simulated, true);
            this.playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
        }

        this.pauseCountdown = true;
        this.Hide(false);
    }

    private void OnShowLocationCB(GameObject obj)
    {
        IViewService viewService = Services.GetService<IViewService>();

        // Only the first allied garrison is centred on. With no garrison the method returns early,
        // leaving the panel open and the countdown running.
        Garrison garrison = this.AlliedGuiGarrisons[0].TryGetGarrison();

        if (garrison == null)
        {
            Diagnostics.LogWarning("Trying to show the location of an encounter with no garrison on the player's side");
            return;
        }

        // Each branch casts to the concrete type so the matching SelectAndCenter overload is
        // called. Any other garrison type centres nothing, but the panel still hides.
        if (garrison is City)
        {
            viewService.SelectAndCenter((garrison as City), true);
        }
        else if (garrison is Army)
        {
            viewService.SelectAndCenter((garrison as Army), true);
        }
        else if (garrison is Village)
        {
            viewService.SelectAndCenter((garrison as Village), true);
        }
        else if (garrison is Fortress)
        {
            viewService.SelectAndCenter((garrison as Fortress), true);
        }
        else if (garrison is Camp)
        {
            viewService.SelectAndCenter((garrison as Camp), true);
        }

        this.pauseCountdown = true;
        this.Hide(false);
    }

    private void ApplyGlobalStrategy()
    {
        // Covers every contender the active empire owns in this encounter. An order is posted only
        // when the selected strategy is non-empty and differs, so a contender already on it gets
        // none.
        IEnumerable<Contender> contenders = this.Encounter.GetOwnContenderFromEmpire((Empire)this.playerControllerRepositoryService.ActivePlayerController.Empire);
        foreach (Contender contender in contenders)
        {
            if ((contender.Strategy != this.selectedGlobalStrategy) && (StaticString.IsNullOrEmpty(this.selectedGlobalStrategy) == false))
            {
                OrderChangeStrategy order = new OrderChangeStrategy(this.Encounter.GUID, contender.GUID, this.selectedGlobalStrategy);
                this.playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
            }
        }
    }

    private bool HasAtLeastOneAlliedUnit()
    {
        // Returns true at the first allied garrison with a hero or at least one unit; an empty
        // list gives false.
        for (int i = 0; i < this.AlliedGuiGarrisons.Count; i++)
        {
            if(this.AlliedGuiGarrisons[i].GuiHero != null || this.AlliedGuiGarrisons[i].GuiUnits.Count > 0)
            {
                return true;
            }
        }
        return false;
    }

    private bool NoSailsDifferences()
    {
        // A side counts as naval when its garrison is a naval army or a fortress, since && binds
        // before ||. Every other contender must match contender 0. A land army against a fortress
        // gives false, a naval army against a fortress gives true, and a single contender gives
        // true.
        bool isNaval = this.Encounter.Contenders[0].Garrison is Army && (this.Encounter.Contenders[0].Garrison as Army).IsNaval || this.Encounter.Contenders[0].Garrison is Fortress;

        for (int i = 1; i < this.Encounter.Contenders.Count; i++)
        {
            bool isOtherNaval = this.Encounter.Contenders[i].Garrison is Army && (this.Encounter.Contenders[i].Garrison as Army).IsNaval || this.Encounter.Contenders[i].Garrison is Fortress;
            if (isNaval != isOtherNaval)
            {
                return false;
            }
        }

        return true;
    }

    private IEnumerator RunCountdown()
    {
        // The end time is read once, so later changes to the setup phase do not move this
        // countdown.
        double setupEndtime = this.Encounter.SetupPhaseTime.EndTime;
        double delta        = this.Encounter.SetupPhaseTime.EndTime - global::Game.Time;
        double notificationDuration = this.Encounter.SetupPhaseTime.Duration;

        while (delta > 0.1)
        {
            delta = setupEndtime - global::Game.Time;
            // The arc shrinks with the remaining fraction; e.g. 15 of 30 seconds left gives 360 ×
            // 0.5 = 180 degrees.
            this.NotificationTimerArc.MaxAngle = 360f * (float)(delta / notificationDuration);
            // White above 10 seconds left, orange above 5 and up to 10, red at 5 or less.
            this.NotificationTimerArc.TintColor = (delta <= 10d) ? ((delta <= 5d) ?
                new Color(1f, 0f, 0f) : new Color(1f, 0.66f, 0f)) : new Color(1f, 1f, 1f);

            // A pause ends the coroutine without hiding, because the action that set the flag has
            // already hidden the panel.
            if (this.pauseCountdown)
            {
                yield break;
            }
            yield return null;
        }

        // Reached once the remaining time falls to 0.1 or below, which hides the panel.
        this.Hide(false);
        yield break;
    }

    private IEnumerator TryToFocusOnEncounter(Encounter encounter)
    {
        if (encounter == null)
            yield break;

        // Polls every frame until the encounter leaves the Setup state.
        while (encounter.EncounterState == global::EncounterState.Setup)
        {
            yield return null;
        }

        IViewService viewService = Services.GetService<IViewService>();
        if (viewService != null)
        {
            WorldView worldView = (viewService.FindByType(typeof(WorldView)) as WorldView);
            if (worldView != null)
            {
                IWorldEntityFactoryService wefService = worldView.CurrentWorldViewTechnique.Services.GetService<IWorldEntityFactoryService>();
                // Then waits until the world view's entity factory holds the encounter's GUID
                // before centring. With no view service or world view, the coroutine ends without
                // centring.
                while (wefService.Contains(encounter.GUID) == false)
                {
                    yield return null;
                }
                viewService.SelectAndCenter(encounter);
            }
        }
        yield break;
    }

    #endregion
}
