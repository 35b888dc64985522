/*
 * Shows the notification that a pillar is unused: it sets the header and takes the description
 * from the GUI element keyed by the event name.
 */
using System.Collections;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationPanelPillarUnused : NotificationPanelBase
{
	public AgePrimitiveLabel Description;

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		autoPopupToggle.State = guiNotificationSettingsService.AutoPopupNotificationPillarUnused;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		guiNotificationSettingsService.AutoPopupNotificationPillarUnused = autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (guiNotification != null && notificationItem != null)
		{
			SetHeader();
			if (base.GuiService.GuiPanelHelper.TryGetGuiElement(guiNotification.RaisedEvent.EventName, out GuiElement guiElement))
			{
				// The description is used as stored, without passing through FormatDescription.
				Description.Text = guiElement.Description;
			}
		}
	}
}
