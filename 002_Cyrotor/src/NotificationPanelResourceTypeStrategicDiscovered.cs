/*
 * Resource discovery panel for strategic resources: it lists rows the same way, but its auto-popup
 * toggle reads and writes the setting for strategic discoveries.
 */
using UnityEngine;

public class NotificationPanelResourceTypeStrategicDiscovered : NotificationPanelResourceDiscovered
{
	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		this.autoPopupToggle.State = base.guiNotificationSettingsService.AutoPopupNotificationResourceTypeStrategicDiscovered;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		base.guiNotificationSettingsService.AutoPopupNotificationResourceTypeStrategicDiscovered = this.autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}
}
