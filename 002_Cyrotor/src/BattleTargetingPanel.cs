/*
 * Handles the player's side of a battle's targeting phase: a ready button, a countdown bar and an
 * end-of-phase key, where the button and the key send ready orders for the player's contenders.
 * Bind attaches an encounter, and the Encounter setter moves the TargetingPhaseUpdate subscription
 * from the old encounter to the new one; Unbind, also called from OnHide, detaches it. OnShow
 * shows the state message panel, starts the countdown and key-watching coroutines, and refreshes
 * the button, and every targeting phase update restarts both coroutines. Bind has to come before
 * Show, because StartCountdown reads the encounter.
 */
#region Imports

using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Input;
using UnityEngine;

#endregion

public class BattleTargetingPanel : GuiPlayerControllerPanel
{
    public AgeControlButtonRadial ReadyButton;
    public AgePrimitiveLabel ReadyButtonLabel;
    public AgeTransform DurationProgress;

    private Encounter encounter;
    private IKeyMappingService keyMappingService;

    public Encounter Encounter
    {
        get
        {
            return this.encounter;
        }
        private set
        {
            // Unsubscribing before the swap keeps updates from a previous encounter from
            // restarting this panel's countdown.
            if (this.encounter != null)
            {
                this.Encounter.TargetingPhaseUpdate -= new EventHandler<TargetingPhaseStartEventArgs>(this.Encounter_TargetingPhaseStart);
            }

            this.encounter = value;
            if (this.encounter != null)
            {
                this.Encounter.TargetingPhaseUpdate += new EventHandler<TargetingPhaseStartEventArgs>(this.Encounter_TargetingPhaseStart);
            }
        }
    }

    /// <summary>
    /// Only contenders owned by the panel's empire, so ready orders are never sent for other
    /// empires' contenders.
    /// </summary>
    public IEnumerable<Contender> PlayerContenders
    {
        get
        {
            return this.Encounter.GetOwnContenderFromEmpire(this.Empire);
        }
    }

    /// <summary>
    /// Returns true without any other action.
    /// </summary>
    public override bool HandleCancelRequest()
    {
        return true;
    }

    public void Bind(Encounter encounter)
    {
        if (this.Encounter != null)
        {
            this.Unbind();
        }

        this.Encounter = encounter;

        // The key service is fetched here; CheckTargetingEndPhaseKey stops at once when it is
        // null, so the key shortcut only works when Bind runs before Show.
        this.keyMappingService = Services.GetService<IKeyMappingService>();
    }

    public override void Unbind()
    {
        this.Encounter = null;
        
        this.keyMappingService = null;
    }

    public override void RefreshContent()
    {
        if (this.Encounter == null)
        {
            return;
        }

        // Ready button label and enable
        bool targetingInProgress = this.Encounter.IsPlayerInPhase(ContenderState.TargetingPhaseInProgress);
        // The label and tooltip switch between the ready prompt and a waiting-for-others message.
        if (targetingInProgress)
        {
            this.ReadyButtonLabel.Text = AgeLocalizer.Instance.LocalizeString("%BattleTargetingReadyTitle");
            this.ReadyButton.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%BattleTargetingReadyDescription");
        }
        else
        {
            this.ReadyButtonLabel.Text = AgeLocalizer.Instance.LocalizeString("%BattleLaunchWaitingForOtherTitle");
            this.ReadyButton.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%BattleLaunchWaitingForOtherDescription");
        }

        // The button is only clickable while the player is still targeting.
        this.ReadyButton.AgeTransform.Enable = targetingInProgress;

        if (TutorialManager.IsActivated)
        {
            IGameService gameService = Services.GetService<IGameService>();
            if (gameService != null && gameService.Game != null && gameService.Game is global::Game)
            {
                ITutorialService tutorialService = gameService.Game.Services.GetService<ITutorialService>();
                if (tutorialService != null)
                {
                    // The &= lets the tutorial only disable the button, never enable it; the
                    // default of true leaves it enabled when the key has no value.
                    this.ReadyButton.AgeTransform.Enable &= tutorialService.GetValue<bool>(TutorialManager.EnableTargetingButtonKey, true);
                }
            }
        }
    }

    #region Coroutines

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

        this.GuiService.GetGuiPanel<BattleStateMessagePanel>().Show();
        this.GuiService.GetGuiPanel<BattleStateMessagePanel>().RefreshContent();

        this.StartCountdown();

        // Started by name so the StopCoroutine calls using the same string can stop it.
        this.StartCoroutine("CheckTargetingEndPhaseKey");

        this.RefreshContent();
    }

    protected override IEnumerator OnHide(bool instant)
    {
        this.Unbind();
        this.StopCoroutine("RunCountdown");
        this.StopCoroutine("CheckTargetingEndPhaseKey");
        yield return base.OnHide(instant);
    }

    #endregion

    #region Event Handler

    private void Encounter_TargetingPhaseStart(object sender, TargetingPhaseStartEventArgs e)
    {
        // Stopping first ensures only one countdown runs after a phase update.
        this.StopCoroutine("RunCountdown");
        this.StartCountdown();

        this.StopCoroutine("CheckTargetingEndPhaseKey");
        this.StartCoroutine("CheckTargetingEndPhaseKey");
    }

    #endregion

    #region Countdown animation

    private void StartCountdown()
    {
        // The bar is hidden when the phase end time has already passed, and no countdown runs.
        if (this.Encounter.TargetingPhaseTime.EndTime > global::Game.Time)
        {
            this.DurationProgress.Visible = true;
            this.StartCoroutine("RunCountdown", this.Encounter.TargetingPhaseTime);
        }
        else
        {
            this.DurationProgress.Visible = false;
        }
    }

    private IEnumerator RunCountdown(Encounter.PhaseTime phaseTime)
    {
        this.DurationProgress.PercentRight = 100f;
        double baseDelta = phaseTime.Duration;

        double delta = phaseTime.EndTime - global::Game.Time;
        while (delta > 0)
        {
            delta = phaseTime.EndTime - global::Game.Time;
            // The bar fills as time elapses: with a duration of 30 and 12 left, PercentLeft is (1
            // - 12/30) * 100 = 60.
            this.DurationProgress.PercentLeft = (float)((1 - delta / baseDelta) * 100);
            yield return null;
        }
    }
    #endregion

    private IEnumerator CheckTargetingEndPhaseKey()
    {
        if (this.keyMappingService == null)
        {
            yield break;
        }

        bool ready = false;
        // The loop ends after the first key press, so a second press is only caught once a phase
        // update restarts the coroutine.
        while (!ready)
        {
            // Checked again on every frame because Unbind can clear the service while the
            // coroutine is still running.
            if (this.keyMappingService != null && this.keyMappingService.GetKeyDown(KeyAction.ControlBindingsEndOfPhase))
            {
                this.SetContendersReadyForNextPhase();
                ready = true;
            }
            yield return null;
        }
    }

    #region Click and Callback Methods

    private void OnOffensiveCB(GameObject obj)
    {
    }

    private void OnDefensiveCB(GameObject obj)
    {
    }

    private void OnHoldPositionCB(GameObject obj)
    {
    }

    private void OnReadyCB(GameObject obj)
    {
        this.SetContendersReadyForNextPhase();
    }

    private void SetContendersReadyForNextPhase()
    {
        foreach (Contender contender in this.PlayerContenders)
        {
            // Contenders in any other state are skipped, so only those still targeting get an
            // order.
            if (contender.ContenderState == ContenderState.TargetingPhaseInProgress)
            {
                OrderReadyForNextPhase order = new OrderReadyForNextPhase(this.Encounter.GUID, contender.GUID);
                this.PlayerController.PostOrder(order);
            }
        }
    }

    #endregion
}
