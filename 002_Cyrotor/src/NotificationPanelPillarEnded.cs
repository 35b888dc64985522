/*
 * Shows the notification that a pillar ended. OnShow fills the description from the event's GUI
 * element, formatted by the notification. The show-location button centers the view on the event's
 * world position.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationPanelPillarEnded : NotificationPanelBase
{
	public AgePrimitiveLabel Description;

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		autoPopupToggle.State = guiNotificationSettingsService.AutoPopupNotificationPillarEnded;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		guiNotificationSettingsService.AutoPopupNotificationPillarEnded = autoPopupToggle.State;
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
				Description.Text = guiNotification.FormatDescription(guiElement.Description, base.GuiService);
			}
		}
	}

	/// <summary>
	/// This button leaves the panel open after centering. It does nothing when the notification or
	/// its event is of another type.
	/// </summary>
	private void OnShowLocationCB(GameObject obj)
	{
		GuiNotificationPillarEnded guiNotificationPillarEnded = guiNotification as GuiNotificationPillarEnded;
		if (guiNotificationPillarEnded != null)
		{
			EventPillarEnded eventPillarEnded = guiNotificationPillarEnded.RaisedEvent as EventPillarEnded;
			if (eventPillarEnded != null)
			{
				IViewService viewService = Services.GetService<IViewService>();
				viewService.SelectAndCenter(eventPillarEnded.WorldPosition);
			}
		}
	}
}
