/*
 * Shows the city-razed notification: when the panel opens, it sets the header and fills the
 * description from the GUI element named after the raised event, formatted by the notification
 * itself.
 */
using Cyrotor.Unity.Gui;
using System.Collections;
using UnityEngine;

public class NotificationPanelCityRazed : NotificationPanelBase
{
	public AgePrimitiveLabel Description;

	public NotificationPanelCityRazed()
	{
	}

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		this.autoPopupToggle.State = this.guiNotificationSettingsService.AutoPopupNotificationCityRazed;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		this.guiNotificationSettingsService.AutoPopupNotificationCityRazed = this.autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	protected override System.Collections.IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (this.guiNotification != null && this.notificationItem != null)
		{
			this.SetHeader();
			GuiNotificationCityRazed guiNotification = this.guiNotification as GuiNotificationCityRazed;
			GuiElement guiElement;
			// The description is left as it was when the notification is not a city-razed one or
			// no GUI element matches the event name.
			if (guiNotification != null && base.GuiService.GuiPanelHelper.TryGetGuiElement(guiNotification.RaisedEvent.EventName, out guiElement))
			{
				this.Description.Text = this.guiNotification.FormatDescription(guiElement.Description, base.GuiService);
			}
		}
	}
}
