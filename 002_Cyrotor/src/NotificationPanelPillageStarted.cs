/*
 * A pillage-update panel whose auto-popup toggle reads and writes the pillage-started setting,
 * then reapplies the base auto-popup status after each change.
 */
using UnityEngine;

public class NotificationPanelPillageStarted : NotificationPanelPillageUpdate
{
	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		autoPopupToggle.State = guiNotificationSettingsService.AutoPopupNotificationPillageStarted;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		guiNotificationSettingsService.AutoPopupNotificationPillageStarted = autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}
}
