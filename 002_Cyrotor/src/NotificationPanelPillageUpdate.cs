/*
 * Shows a pillage update. OnShow fills the description from the GUI element keyed by the event
 * name, formatted by the notification itself. The show-location button centers the view on the
 * pillaged point of interest and closes the panel.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationPanelPillageUpdate : NotificationPanelBase
{
	public AgePrimitiveLabel Description;

	/// <summary>
	/// Adds nothing of its own. Subclasses call this and then read their own setting into the
	/// toggle.
	/// </summary>
	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		guiNotificationSettingsService.AutoPopupNotificationCityCaptured = autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (guiNotification != null && notificationItem != null)
		{
			SetHeader();
			GuiNotificationPillageUpdate guiNotificationPillageUpdate = guiNotification as GuiNotificationPillageUpdate;
			if (guiNotificationPillageUpdate != null && base.GuiService.GuiPanelHelper.TryGetGuiElement(guiNotificationPillageUpdate.RaisedEvent.EventName, out GuiElement guiElement))
			{
				Description.Text = guiNotification.FormatDescription(guiElement.Description, base.GuiService);
			}
		}
	}

	private void OnShowLocationCB(GameObject obj)
	{
		// Does nothing unless the event is an EventPillageUpdate that has a point of interest to
		// center on.
		if (guiNotification is GuiNotificationPillageUpdate guiNotificationPillageUpdate)
		{
			EventPillageUpdate eventPillageUpdate = guiNotificationPillageUpdate.RaisedEvent as EventPillageUpdate;
			if (eventPillageUpdate != null && eventPillageUpdate.PointOfInterest != null)
			{
				IViewService service = Services.GetService<IViewService>();
				service.SelectAndCenter(eventPillageUpdate.PointOfInterest.WorldPosition);
				Hide(instant: false);
			}
		}
	}
}
