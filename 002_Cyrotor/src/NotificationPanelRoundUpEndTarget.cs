/*
 * Shows the outcome of a round-up that targeted the player: the hero's anti-spy result line, an
 * auto-popup toggle backed by the notification settings service, and a handler that centers the
 * view on the targeted city. DisplayAntiSpyResult overrides a hook of the round-up base panel; it
 * looks the hero up by GUID in the game's entity repository and hands the unit and its result to
 * RoundUpResultLine.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

public class NotificationPanelRoundUpEndTarget : NotificationPanelRoundUpEndBase
{
	public RoundUpResultLine RoundUpResultLine;

	public AgeControl ShowLocationButton;

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		// Runs after the base call so the toggle shows this notification type's own stored
		// auto-popup setting.
		autoPopupToggle.State = guiNotificationSettingsService.AutoPopupNotificationRoundUpEndTarget;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		// Saves the new toggle state as this notification type's auto-popup preference before the
		// base refresh.
		guiNotificationSettingsService.AutoPopupNotificationRoundUpEndTarget = autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	protected override void DisplayAntiSpyResult(EventRoundUpEndBase eventRoundUpEndBase)
	{
		// An event of any other round-up type falls through and nothing is shown.
		EventRoundUpEndTarget eventRoundUpEndTarget = eventRoundUpEndBase as EventRoundUpEndTarget;
		if (eventRoundUpEndTarget != null)
		{
			IGameService gameService = Services.GetService<IGameService>();
			IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
			IGameEntity heroEntity = null;
			if (gameEntityRepositoryService.TryGetValue(eventRoundUpEndTarget.HeroGUID, out heroEntity))
			{
				Unit unit = heroEntity as Unit;
				if (unit != null)
				{
					DepartmentOfIntelligence.AntiSpyResult antiSpyResult = eventRoundUpEndTarget.AntiSpyResult;
					// A Wounded result is shown as Injured when the hero's current injured value
					// equals its maximum, for example 3 of 3; at 2 of 3 it stays Wounded.
					if (antiSpyResult == DepartmentOfIntelligence.AntiSpyResult.Wounded && unit.GetPropertyValue(SimulationProperties.CurrentInjuredValue) == unit.GetPropertyValue(SimulationProperties.MaximumInjuredValue))
					{
						antiSpyResult = DepartmentOfIntelligence.AntiSpyResult.Injured;
					}
					RoundUpResultLine.RefreshContent(unit, "%NotificationRoundUpTargetAntiSpyFormat", antiSpyResult, base.GuiService.GuiPanelHelper);
				}
			}
		}
	}

	private void OnShowLocationCB(GameObject obj)
	{
		GuiNotificationRoundUpEndTarget guiNotificationRoundUpEndTarget = guiNotification as GuiNotificationRoundUpEndTarget;
		if (guiNotificationRoundUpEndTarget != null)
		{
			EventRoundUpEndTarget eventRoundUpEndTarget = guiNotificationRoundUpEndTarget.RaisedEvent as EventRoundUpEndTarget;
			if (eventRoundUpEndTarget != null)
			{
				IGameEntityRepositoryService gameEntityRepositoryService = base.Game.Services.GetService<IGameEntityRepositoryService>();
				IGameEntity targetedEntity = null;
				// If the city GUID no longer resolves, or the entity is not a City, nothing
				// happens and the panel stays open.
				if (gameEntityRepositoryService.TryGetValue(eventRoundUpEndTarget.TargetedCity, out targetedEntity))
				{
					IViewService viewService = Services.GetService<IViewService>();
					if (viewService != null && targetedEntity is City)
					{
						viewService.SelectAndCenter(targetedEntity as City);
						// The panel hides only after the view has centered, so a failed lookup
						// leaves it visible.
						Hide();
					}
				}
			}
		}
	}
}
