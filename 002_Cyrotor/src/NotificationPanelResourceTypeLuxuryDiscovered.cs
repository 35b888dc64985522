/*
 * Resource discovery panel for luxury resources: it lists rows the same way, but its auto-popup
 * toggle reads and writes the setting for luxury discoveries.
 */
using UnityEngine;

public class NotificationPanelResourceTypeLuxuryDiscovered : NotificationPanelResourceDiscovered
{
	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		this.autoPopupToggle.State = base.guiNotificationSettingsService.AutoPopupNotificationResourceTypeLuxuryDiscovered;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		base.guiNotificationSettingsService.AutoPopupNotificationResourceTypeLuxuryDiscovered = this.autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}
}
