/*
 * Shows the dismantle-device-suffered notification with the display inherited from its base. It
 * only binds the auto-popup toggle to its own setting in the notification settings service.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationPanelDismantleDeviceSuffered : NotificationPanelDismantleDeviceUpdate
{
	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		autoPopupToggle.State = guiNotificationSettingsService.AutoPopupNotificationDismantleDeviceSuffered;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		guiNotificationSettingsService.AutoPopupNotificationDismantleDeviceSuffered = autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}
}
