/*
 * Shows an imminent empire plan notification. The localized description of the GUI element named
 * after the raised event is filled with the number of turns the event carries.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class NotificationPanelEmpirePlanImminent : NotificationPanelBase
{
	public AgePrimitiveLabel Description;

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		autoPopupToggle.State = guiNotificationSettingsService.AutoPopupNotificationEmpirePlanImminent;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		guiNotificationSettingsService.AutoPopupNotificationEmpirePlanImminent = autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (guiNotification != null && notificationItem != null)
		{
			SetHeader();
			if (guiNotification is GuiNotificationEmpirePlanImminent guiNotificationEmpirePlanImminent && GuiService.GuiPanelHelper.TryGetGuiElement(guiNotificationEmpirePlanImminent.RaisedEvent.EventName, out var element))
			{
				// The event is cast and read without a null check, so the raised event must be the
				// imminent-plan kind. A count of 3 fills the first placeholder with "3".
				Description.Text = string.Format(AgeLocalizer.Instance.LocalizeString(element.Description), (guiNotificationEmpirePlanImminent.RaisedEvent as EventEmpirePlanImminent).NumberOfTurns.ToString());
			}
		}
	}
}
