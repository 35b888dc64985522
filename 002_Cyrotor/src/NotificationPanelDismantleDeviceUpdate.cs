/*
 * Shows a dismantle-device notification by formatting the text of the GUI element named after the
 * raised event into the description label, once the base show has finished. A location callback
 * centres the view on the device's position and then hides the panel.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationPanelDismantleDeviceUpdate : NotificationPanelBase
{
	public AgePrimitiveLabel Description;

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (guiNotification != null && notificationItem != null)
		{
			SetHeader();
			// The description is left unchanged unless the notification is the dismantle kind and
			// an element matches its event name.
			if (guiNotification is GuiNotificationDismantleDeviceUpdate guiNotificationDismantleDeviceUpdate && GuiService.GuiPanelHelper.TryGetGuiElement(guiNotificationDismantleDeviceUpdate.RaisedEvent.EventName, out var element))
			{
				Description.Text = guiNotification.FormatDescription(element.Description, GuiService);
			}
		}
	}

	private void OnShowLocationCB(GameObject obj)
	{
		// The view moves and the panel hides only for a dismantle event whose device position is
		// valid; otherwise nothing happens.
		if (guiNotification is GuiNotificationDismantleDeviceUpdate guiNotificationDismantleDeviceUpdate && guiNotificationDismantleDeviceUpdate.RaisedEvent is EventDismantleDeviceUpdate eventDismantleDeviceUpdate && eventDismantleDeviceUpdate.DevicePosition.IsValid)
		{
			Services.GetService<IViewService>().SelectAndCenter(eventDismantleDeviceUpdate.DevicePosition);
			Hide(instant: false);
		}
	}
}
