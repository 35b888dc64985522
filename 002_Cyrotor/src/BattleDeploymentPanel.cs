/*
 * Drives the player's side of a battle's deployment phase: repositioning buttons, a ready button,
 * a countdown bar and an end-of-phase key. Bind attaches an encounter, and OnShow then refreshes
 * the buttons, subscribes to phase-time changes and starts two name-started coroutines, one
 * filling the countdown bar and one watching the key. Every button action posts one order per
 * contender the player owns in the encounter. A phase-time change restarts both coroutines, and
 * OnHide unsubscribes, unbinds and stops them.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System.Collections.Generic;
using UnityEngine;

public class BattleDeploymentPanel : GuiPlayerControllerPanel
{
	public AgeControlButtonRadial ForwardButton;

	public AgeControlButtonRadial BackwardButton;

	public AgeControlButtonRadial ResetButton;

	public AgeControlButtonRadial LaunchButton;

	public AgePrimitiveLabel LaunchButtonLabel;

	public AgeTransform DurationProgress;

	private Cyrotor.Unity.Input.IKeyMappingService keyMappingService;

	public Encounter Encounter { get; private set; }

	/// <summary>
	/// Recomputed on every read from the bound encounter and the panel's empire, so it needs
	/// Encounter set.
	/// </summary>
	public IEnumerable<Contender> PlayerContenders
	{
		get
		{
			return Encounter.GetOwnContenderFromEmpire(Empire);
		}
	}

	public override bool HandleCancelRequest()
	{
		return true;
	}

	/// <summary>
	/// Must run before Show, because OnShow reads Encounter without a null check.
	/// </summary>
	public void Bind(Encounter encounter)
	{
		if (Encounter != null)
		{
			Unbind();
		}
		Encounter = encounter;
		keyMappingService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Input.IKeyMappingService>();
	}

	public override void Unbind()
	{
		Encounter = null;
		keyMappingService = null;
	}

	public override void RefreshContent()
	{
		if (Encounter == null)
		{
			return;
		}
		// All four buttons share this flag, so they are disabled together once the player has left
		// the deployment phase.
		bool isDeploying = Encounter.IsPlayerInPhase(ContenderState.Deployment);
		if (isDeploying)
		{
			LaunchButtonLabel.Text = AgeLocalizer.Instance.LocalizeString("%BattleDeploymentReadyTitle");
			LaunchButton.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%BattleDeploymentReadyDescription");
		}
		else
		{
			LaunchButtonLabel.Text = AgeLocalizer.Instance.LocalizeString("%BattleLaunchWaitingForOtherTitle");
			LaunchButton.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%BattleLaunchWaitingForOtherDescription");
		}
		LaunchButton.AgeTransform.Enable = isDeploying;
		ForwardButton.AgeTransform.Enable = isDeploying;
		BackwardButton.AgeTransform.Enable = isDeploying;
		ResetButton.AgeTransform.Enable = isDeploying;
		if (TutorialManager.IsActivated)
		{
			Cyrotor.Unity.Game.IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
			if (gameService != null && gameService.Game != null)
			{
				Game game;
				if ((game = (gameService.Game as Game)) != null)
				{
					ITutorialService tutorialService = game.Services.GetService<ITutorialService>();
					if (tutorialService != null)
					{
						// The tutorial can only disable the launch button further, never re-enable
						// it; the true argument is passed as the default for the key.
						LaunchButton.AgeTransform.Enable &= tutorialService.GetValue(TutorialManager.EnableDeploymentButtonKey, true);
					}
				}
			}
		}
	}

	protected override System.Collections.IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		base.GuiService.GetGuiPanel<BattleStateMessagePanel>().Show();
		base.GuiService.GetGuiPanel<BattleStateMessagePanel>().RefreshContent();
		RefreshContent();
		// Subscribes after the first refresh so later phase-time changes restart the countdown and
		// key watcher.
		Encounter.DeployementPhaseTimeChanged += Encounter_DeployementPhaseTimeChanged;
		StartCountdown();
		// Started by name so StopCoroutine with the same name can stop it in OnHide and on
		// phase-time changes.
		StartCoroutine("CheckDeploymentEndPhaseKey");
	}

	protected override System.Collections.IEnumerator OnHide(bool instant)
	{
		if (Encounter != null)
		{
			Encounter.DeployementPhaseTimeChanged -= Encounter_DeployementPhaseTimeChanged;
		}
		Unbind();
		// Unbind above cleared the key service, which also makes a running key watcher do nothing
		// from here on.
		StopCoroutine("RunCountdown");
		StopCoroutine("CheckDeploymentEndPhaseKey");
		yield return base.OnHide(instant);
	}

	private void StartCountdown()
	{
		// Stops any earlier countdown first so only one coroutine drives the bar.
		StopCoroutine("RunCountdown");
		// A phase whose end time has already passed hides the bar instead of starting a countdown.
		if (Encounter.DeployementPhaseTime.EndTime > global::Game.Time)
		{
			DurationProgress.Visible = true;
			StartCoroutine("RunCountdown", Encounter.DeployementPhaseTime);
		}
		else
		{
			DurationProgress.Visible = false;
		}
	}

	private void Encounter_DeployementPhaseTimeChanged(object sender, DeployementPhaseTimeChangedEventArgs e)
	{
		StartCountdown();
		StopCoroutine("CheckDeploymentEndPhaseKey");
		// Restarting the watcher re-arms the key after an earlier press ended it, so it works
		// again for the new phase time.
		StartCoroutine("CheckDeploymentEndPhaseKey");
	}

	private void OnBackwardCB(GameObject obj)
	{
		ChangeDeployment(OrderChangeDeployment.ChangeAction.Backward);
	}

	private void OnForwardCB(GameObject obj)
	{
		ChangeDeployment(OrderChangeDeployment.ChangeAction.Forward);
	}

	private void OnLaunchCB(GameObject obj)
	{
		SetContendersReadyForBattle();
	}

	private void OnResetCB(GameObject obj)
	{
		ChangeDeployment(OrderChangeDeployment.ChangeAction.Reset);
	}

	private void ChangeDeployment(OrderChangeDeployment.ChangeAction deploymentAction)
	{
		foreach (Contender playerContender in PlayerContenders)
		{
			// One order per owned contender, since the player may control several contenders in
			// the same encounter.
			OrderChangeDeployment order = new OrderChangeDeployment(Encounter.GUID, playerContender.GUID, deploymentAction);
			PlayerController.PostOrder(order);
		}
	}

	private void OnOrderResponse(object sender, TicketRaisedEventArgs args)
	{
		RefreshContent();
	}

	private System.Collections.IEnumerator RunCountdown(Encounter.PhaseTime phaseTime)
	{
		DurationProgress.PercentRight = 100f;
		double baseDelta = phaseTime.Duration;
		// The left edge moves with elapsed time, e.g. a duration of 30 with 10 left gives (1 -
		// 10/30) * 100, about 66.7 percent.
		double delta = phaseTime.EndTime - global::Game.Time;
		while (delta > 0.0)
		{
			delta = phaseTime.EndTime - global::Game.Time;
			DurationProgress.PercentLeft = (float)(1.0 - delta / baseDelta) * 100f;
			yield return null;
		}
	}

	private System.Collections.IEnumerator CheckDeploymentEndPhaseKey()
	{
		// The service comes from Bind; without it the key is never checked.
		if (keyMappingService == null)
		{
			yield break;
		}
		bool ready = false;
		while (!ready)
		{
			if (keyMappingService != null && keyMappingService.GetKeyDown(Cyrotor.Unity.Input.KeyAction.ControlBindingsEndOfPhase))
			{
				SetContendersReadyForBattle();
				// The watcher ends after one press, so readiness is posted once per run.
				ready = true;
			}
			yield return null;
		}
	}

	private void SetContendersReadyForBattle()
	{
		foreach (Contender playerContender in PlayerContenders)
		{
			OrderReadyForBattle order = new OrderReadyForBattle(Encounter.GUID, playerContender.GUID);
			Ticket ticket;
			// Each response refreshes the panel, so the launch label switches to the waiting text
			// once the contender has left deployment.
			PlayerController.PostOrder(order, out ticket, OnOrderResponse);
		}
	}
}
