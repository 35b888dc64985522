/*
 * Notification panel for a converted village. On show it fills the description from the GUI
 * element registered under the event's name, and shows the location button only when the event
 * carries a village. The button callback centers the view on that village and then hides the
 * panel.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NotificationPanelVillageConverted : NotificationPanelBase
{
	public AgePrimitiveLabel Description;

	public AgeControl ShowLocationButton;

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		autoPopupToggle.State = guiNotificationSettingsService.AutoPopupNotificationVillageConverted;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		guiNotificationSettingsService.AutoPopupNotificationVillageConverted = autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (guiNotification != null && notificationItem != null)
		{
			SetHeader();
			GuiNotificationVillageConverted guiNotificationVillageConverted = guiNotification as GuiNotificationVillageConverted;
			if (guiNotificationVillageConverted != null)
			{
				GuiElement guiElement;
				// If no GUI element matches the event name, the description keeps its previous
				// text.
				if (base.GuiService.GuiPanelHelper.TryGetGuiElement(guiNotificationVillageConverted.RaisedEvent.EventName, out guiElement))
				{
					Description.Text = guiNotification.FormatDescription(guiElement.Description, base.GuiService);
				}
				if (ShowLocationButton != null)
				{
					// Hidden first so a notification without a village never shows a button left
					// visible by an earlier one.
					ShowLocationButton.AgeTransform.Visible = false;
					EventVillageConverted eventVillageConverted = guiNotificationVillageConverted.RaisedEvent as EventVillageConverted;
					if (eventVillageConverted != null && eventVillageConverted.Village != null)
					{
						ShowLocationButton.AgeTransform.Visible = true;
					}
				}
			}
		}
	}

	private void OnShowLocationCB(GameObject obj)
	{
		GuiNotificationVillageConverted guiNotificationVillageConverted = guiNotification as GuiNotificationVillageConverted;
		if (guiNotificationVillageConverted != null)
		{
			EventVillageConverted eventVillageConverted = guiNotificationVillageConverted.RaisedEvent as EventVillageConverted;
			// Checked again at click time, so a village that is gone by then does nothing.
			if (eventVillageConverted != null && eventVillageConverted.Village != null)
			{
				IViewService service = Services.GetService<IViewService>();
				// Without a view service the panel stays open.
				if (service != null)
				{
					service.SelectAndCenter(eventVillageConverted.Village);
					Hide();
				}
			}
		}
	}
}
