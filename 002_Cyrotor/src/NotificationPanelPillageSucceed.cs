using UnityEngine;

/// <summary>
/// Pillage panel whose auto-popup flag is AutoPopupNotificationPillageSucceed. Showing and
/// centering come from the base.
/// </summary>
public class NotificationPanelPillageSucceed : NotificationPanelPillageUpdate
{
	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		autoPopupToggle.State = guiNotificationSettingsService.AutoPopupNotificationPillageSucceed;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		guiNotificationSettingsService.AutoPopupNotificationPillageSucceed = autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}
}
