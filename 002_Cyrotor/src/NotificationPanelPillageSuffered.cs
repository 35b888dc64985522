/*
 * A pillage-update panel whose auto-popup toggle reads and writes the pillage-suffered setting,
 * then reapplies the base auto-popup status after each change.
 */
using UnityEngine;

public class NotificationPanelPillageSuffered : NotificationPanelPillageUpdate
{
	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		autoPopupToggle.State = guiNotificationSettingsService.AutoPopupNotificationPillageSuffered;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		guiNotificationSettingsService.AutoPopupNotificationPillageSuffered = autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}
}
