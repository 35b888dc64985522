/*
 * Shows the dismantle-device-succeeded notification with the display inherited from its base. It
 * only binds the auto-popup toggle to its own setting in the notification settings service.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationPanelDismantleDeviceSucceed : NotificationPanelDismantleDeviceUpdate
{
	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		autoPopupToggle.State = guiNotificationSettingsService.AutoPopupNotificationDismantleDeviceSucceed;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		guiNotificationSettingsService.AutoPopupNotificationDismantleDeviceSucceed = autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}
}
