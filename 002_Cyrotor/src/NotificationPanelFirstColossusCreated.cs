/*
 * Keeps the first-colossus notification panel's auto-popup toggle and its notification setting in
 * step. When shown, it fills the header only if a notification is attached.
 */
using System.Collections;

public class NotificationPanelFirstColossusCreated : NotificationPanelBase
{
	public AgePrimitiveLabel Description;

	public NotificationPanelFirstColossusCreated()
	{
	}

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		this.autoPopupToggle.State = this.guiNotificationSettingsService.AutoPopupNotificationFirstColossusCreated;
	}

	protected override void OnSwitchAutoPopupCB(UnityEngine.GameObject obj)
	{
		// The setting is written before the base callback runs, so the base callback sees the
		// toggle state already saved.
		this.guiNotificationSettingsService.AutoPopupNotificationFirstColossusCreated = this.autoPopupToggle.State;
		base.OnSwitchAutoPopupCB(obj);
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (this.guiNotification != null)
		{
			this.SetHeader();
		}
		yield break;
	}
}
