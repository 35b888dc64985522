/*
 * Shows the dismantle-device-started notification with the display inherited from its base. It
 * only binds the auto-popup toggle to its own setting in the notification settings service.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationPanelDismantleDeviceStarted : NotificationPanelDismantleDeviceUpdate
{
	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		autoPopupToggle.State = guiNotificationSettingsService.AutoPopupNotificationDismantleDeviceStarted;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		guiNotificationSettingsService.AutoPopupNotificationDismantleDeviceStarted = autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}
}
