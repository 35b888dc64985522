/*
 * Base panel for battle encounter notifications. OnShow takes the encounter from the notification,
 * subscribes to its contender events and resolves the player's empire from the raised event. It
 * then shows the allied and enemy side panels before the first refresh. RefreshContent hides the
 * panel at once if the encounter, its contenders, the game or the encounter's repository entry is
 * gone; otherwise it refreshes the header, title, both sides and the strength gauge. A change in
 * the contender list triggers a full refresh, while a contender update redraws only the gauge, and
 * OnHide unsubscribes and clears the encounter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class NotificationPanelEncounterBase : NotificationPanelBase
{
	/// <summary>
	/// Set in OnShow and cleared in OnHide; the garrison properties read through it, so they work
	/// only while the panel is shown.
	/// </summary>
	private GuiNotificationEncounter guiNotificationEncounter;

	protected Empire playerEmpire;

	protected IPlayerControllerRepositoryService playerControllerRepositoryService;

	public BattleSidePanel PlayerBattleSidePanel;

	public BattleSidePanel EnemyBattleSidePanel;

	public AgePrimitiveSector PlayerStrengthSector;

	public AgePrimitiveSector EnemyStrengthSector;

	/// <summary>
	/// Subclasses override this to make the player's side panel read-only; the enemy side is always
	/// shown read-only.
	/// </summary>
	protected virtual bool ReadOnly => false;

	/// <summary>
	/// These garrison lists come from the notification; RefreshMilitaryPower takes each side's main
	/// contender from them for the gauge colors.
	/// </summary>
	protected List<GuiGarrison> AlliedGuiGarrisons => guiNotificationEncounter.AlliedGuiGarrisons;

	protected List<GuiGarrison> EnemyGuiGarrisons => guiNotificationEncounter.EnemyGuiGarrisons;

	public Encounter Encounter { get; private set; }

	public override void RefreshContent()
	{
		base.RefreshContent();
		if (guiNotification != null && notificationItem != null)
		{
			// Only the first failed check is recorded, and any recorded reason stops the refresh.
			string shutdownReason = null;
			if (Encounter == null)
			{
				shutdownReason = "this.Encounter == null";
			}
			else if (Encounter.Contenders == null)
			{
				shutdownReason = "this.Encounter.Contenders == null";
			}
			else if (base.Game == null)
			{
				shutdownReason = "this.Game == null";
			}
			else
			{
				IEncounterRepositoryService service = base.Game.Services.GetService<IEncounterRepositoryService>();
				if (service == null || !service.Contains(Encounter.GUID))
				{
					shutdownReason = "encounterRepositoryService == null || !encounterRepositoryService.Contains(this.Encounter.GUID)";
				}
			}
			if (!string.IsNullOrEmpty(shutdownReason))
			{
				Diagnostics.LogWarning("Emergency shutdown: \"{0}\".", shutdownReason);
				// An instant hide runs OnHide, which also detaches the encounter handlers.
				Hide(instant: true);
				return;
			}
			SetHeader();
			OverrideTitle();
			PlayerBattleSidePanel.RefreshContent();
			EnemyBattleSidePanel.RefreshContent();
			RefreshMilitaryPower();
		}
	}

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		autoPopupToggle.State = guiNotificationSettingsService.AutoPopupNotificationEncounter;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		guiNotificationSettingsService.AutoPopupNotificationEncounter = autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		guiNotificationEncounter = guiNotification as GuiNotificationEncounter;
		// Non-encounter notifications are hidden before anything is subscribed, so no handlers are
		// left attached.
		if (guiNotificationEncounter == null)
		{
			Hide(instant: true);
			yield break;
		}
		Encounter = guiNotificationEncounter.Encounter;
		if (Encounter == null || Encounter.Contenders == null)
		{
			Hide(instant: true);
			yield break;
		}
		Diagnostics.Assert(Encounter.Contenders != null);
		// OnHide removes both handlers, so each successful show is matched by one unsubscribe.
		Encounter.ContenderCollectionChange += Encounter_ContenderCollectionChange;
		Encounter.ContenderUpdate += Encounter_ContenderUpdate;
		Encounter.LogLastSnapShot();
		GameEvent gameEvent = guiNotificationEncounter.RaisedEvent as GameEvent;
		// The player's empire must be set before RefreshContent, because the gauge groups
		// contenders and picks colors relative to it.
		playerEmpire = gameEvent.Empire as Empire;
		PlayerBattleSidePanel.Show(Encounter, AlliedGuiGarrisons, ReadOnly);
		EnemyBattleSidePanel.Show(Encounter, EnemyGuiGarrisons, true);
		// The first refresh runs only after the side panels are shown, because it refreshes both
		// of them.
		RefreshContent();
	}

	protected override IEnumerator OnHide(bool instant)
	{
		PlayerBattleSidePanel.Hide(instant);
		EnemyBattleSidePanel.Hide(instant);
		if (Encounter != null)
		{
			Encounter.ContenderUpdate -= Encounter_ContenderUpdate;
			Encounter.ContenderCollectionChange -= Encounter_ContenderCollectionChange;
			Encounter = null;
		}
		guiNotificationEncounter = null;
		// The base hide runs last, after the side panels and encounter handlers are released.
		yield return base.OnHide(instant);
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		// Cached for subclasses while a game is loaded and cleared again in OnUnloadGame.
		playerControllerRepositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
		Diagnostics.Assert(playerControllerRepositoryService != null);
	}

	protected override void OnUnloadGame(IGame game)
	{
		playerControllerRepositoryService = null;
		base.OnUnloadGame(game);
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		// The side panels load after the base load and unload before the base unload.
		PlayerBattleSidePanel.Load();
		EnemyBattleSidePanel.Load();
	}

	protected override void OnUnload()
	{
		PlayerBattleSidePanel.Unload();
		EnemyBattleSidePanel.Unload();
		base.OnUnload();
	}

	protected void Encounter_ContenderCollectionChange(object sender, ContenderCollectionChangeEventArgs e)
	{
		RefreshContent();
	}

	protected void Encounter_ContenderUpdate(object sender, ContenderUpdateEventArgs e)
	{
		RefreshMilitaryPower();
	}

	protected Contender GetFirstPlayerContender()
	{
		// First throws if none of the allied contenders belongs to the player's empire.
		return Encounter.GetAlliedContendersFromEmpire(playerEmpire).First((Contender contender) => contender.Empire == playerEmpire);
	}

	/// <summary>
	/// Sums one side's current military power. The player's own contenders count only while they
	/// take part in battle. Other empires' armies are left out when they are camouflaged and their
	/// position is not detected for the player, or when they are privateers.
	/// </summary>
	private float GetContendersMilitaryPower(IEnumerable<Contender> oneSideContenders, Empire playerEmpire)
	{
		float totalMilitaryPower = 0f;
		foreach (Contender oneSideContender in oneSideContenders)
		{
			if (oneSideContender.Empire.Index == playerEmpire.Index)
			{
				if (!oneSideContender.IsTakingPartInBattle)
				{
					continue;
				}
			}
			else if (base.Game != null)
			{
				IGameEntityRepositoryService gameEntityRepositoryService = base.Game.Services.GetService<IGameEntityRepositoryService>();
				if (gameEntityRepositoryService != null && gameEntityRepositoryService.TryGetValue(oneSideContender.GUID, out var gameEntity))
				{
					Army army = gameEntity as Army;
					if (army != null && army.IsCamouflaged)
					{
						IVisibilityService visibilityService = base.Game.Services.GetService<IVisibilityService>();
						if (visibilityService != null && !visibilityService.IsWorldPositionDetectedFor(army.WorldPosition, playerEmpire))
						{
							continue;
						}
					}
					if (army != null && army.IsPrivateers)
					{
						continue;
					}
				}
			}
			// Only the latest snapshot counts, and a contender with no living units (health above
			// zero) adds nothing.
			ContenderSnapShot contenderSnapShot = oneSideContender.ContenderSnapShots[oneSideContender.ContenderSnapShots.Count - 1];
			float contenderMilitaryPower = 0f;
			List<UnitSnapShot> livingUnitSnapShots = contenderSnapShot.UnitSnapShots.FindAll((UnitSnapShot unitSnapshot) => unitSnapshot.GetPropertyValue(SimulationProperties.Health) > 0f);
			if (livingUnitSnapShots.Count == 0)
			{
				continue;
			}
			for (int i = 0; i < livingUnitSnapShots.Count; i++)
			{
				contenderMilitaryPower += livingUnitSnapShots[i].GetPropertyValue(SimulationProperties.MilitaryPower);
			}
			// When the first unit of the first snapshot is a reinforcement, the sum becomes an
			// average. For example, living units of 10, 20 and 30 give 20 instead of 60.
			if (oneSideContender.ContenderSnapShots.Count > 0 && oneSideContender.ContenderSnapShots[0].UnitSnapShots != null && oneSideContender.ContenderSnapShots[0].UnitSnapShots.Count > 0 && oneSideContender.ContenderSnapShots[0].UnitSnapShots[0].IsReinforcement)
			{
				contenderMilitaryPower /= livingUnitSnapShots.Count;
			}
			totalMilitaryPower += contenderMilitaryPower;
		}
		return totalMilitaryPower;
	}

	private void OverrideTitle()
	{
		if (base.GuiService.GuiPanelHelper.TryGetGuiElement(guiNotification.GetGuiElementName(), out var element))
		{
			Title.Text = AdaptColorsToTitleBackground(guiNotificationEncounter.FormatDescription(element.Description, base.GuiService));
		}
	}

	private void RefreshMilitaryPower()
	{
		// First throws if either side has no main-contender garrison.
		GuiGarrison alliedGuiGarrison = AlliedGuiGarrisons.First((GuiGarrison guiGarrison) => guiGarrison.IsMainContender);
		GuiGarrison enemyGuiGarrison = EnemyGuiGarrisons.First((GuiGarrison guiGarrison) => guiGarrison.IsMainContender);
		PlayerStrengthSector.TintColor = alliedGuiGarrison.GetEmpireColor(playerEmpire);
		EnemyStrengthSector.TintColor = enemyGuiGarrison.GetEmpireColor(playerEmpire);
		float alliedMilitaryPower = GetContendersMilitaryPower(Encounter.GetAlliedContendersFromEmpire(playerEmpire), playerEmpire);
		float enemyMilitaryPower = GetContendersMilitaryPower(Encounter.GetEnemiesContenderFromEmpire(playerEmpire), playerEmpire);
		// When neither side has any power, the gauge splits evenly at 180 degrees.
		if (alliedMilitaryPower + enemyMilitaryPower <= 0f)
		{
			PlayerStrengthSector.MinAngle = 180f;
			EnemyStrengthSector.MaxAngle = PlayerStrengthSector.MinAngle;
		}
		else
		{
			// The allied share is rounded up in degrees, and the enemy sector ends at the same
			// boundary. For example, allied 30 and enemy 10 give 360 - ceil(360 * 30 / 40) = 90.
			PlayerStrengthSector.MinAngle = 360f - Mathf.Ceil(360f * alliedMilitaryPower / (alliedMilitaryPower + enemyMilitaryPower));
			EnemyStrengthSector.MaxAngle = PlayerStrengthSector.MinAngle;
		}
	}
}
