/*
 * Shows the notification raised when a regional building is destroyed. On show it fills the header
 * and a description formatted from the GUI element that matches the event name. Its auto-popup
 * toggle is tied to a setting for this notification type, and it can center the view on the
 * event's world position.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System.Collections;
using UnityEngine;

public class NotificationPanelRegionalBuildingDestroyed : NotificationPanelBase
{
	public AgePrimitiveLabel Description;

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		// The toggle shows the stored setting for this notification type, applied after the base
		// class has done its own setup.
		this.autoPopupToggle.State = base.guiNotificationSettingsService.AutoPopupNotificationRegionalBuildingDestroyed;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		// Stores the toggle's new state in the setting, then runs only the base class's status
		// setup, not this override.
		base.guiNotificationSettingsService.AutoPopupNotificationRegionalBuildingDestroyed = this.autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (this.guiNotification != null && this.notificationItem != null)
		{
			this.SetHeader();
			GuiElement guiElement;
			// If no GUI element is registered under the event name, the description label keeps
			// the text it already had.
			if (base.GuiService.GuiPanelHelper.TryGetGuiElement(this.guiNotification.RaisedEvent.EventName, out guiElement))
			{
				this.Description.Text = this.guiNotification.FormatDescription(guiElement.Description, base.GuiService);
			}
		}
	}

	private void OnShowLocationCB(GameObject obj)
	{
		GuiNotificationRegionalBuildingDestroyed guiNotificationRegionalBuildingDestroyed = this.guiNotification as GuiNotificationRegionalBuildingDestroyed;
		if (guiNotificationRegionalBuildingDestroyed != null)
		{
			EventRegionalBuildingDestroyed eventRegionalBuildingDestroyed = guiNotificationRegionalBuildingDestroyed.RaisedEvent as EventRegionalBuildingDestroyed;
			if (eventRegionalBuildingDestroyed != null)
			{
				IViewService viewService = Services.GetService<IViewService>();
				viewService.SelectAndCenter(eventRegionalBuildingDestroyed.WorldPosition);
			}
		}
	}
}
