/*
 * Shows a black spot used notification. The header is set by SetHeader, and the description is the
 * event's localized GUI element text with $EmpireName replaced by the victim's colorized name,
 * then passed through FormatDescription. The toggle is bound to the black spot used setting.
 */
using System.Collections;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationPanelBlackSpotUsed : NotificationPanelBase
{

	public AgePrimitiveLabel Description;

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		autoPopupToggle.State = guiNotificationSettingsService.AutoPopupNotificationBlackSpotUsed;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		guiNotificationSettingsService.AutoPopupNotificationBlackSpotUsed = autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (guiNotification != null && notificationItem != null)
		{
			SetHeader();
			GuiNotificationBlackSpotUsed guiNotificationBlackSpotUsed = guiNotification as GuiNotificationBlackSpotUsed;
			if (guiNotificationBlackSpotUsed != null)
			{
				GuiElement guiElement = default(GuiElement);
				if (base.GuiService.GuiPanelHelper.TryGetGuiElement(guiNotification.RaisedEvent.EventName, out guiElement))
				{
					EventBlackSpotUsed eventBlackSpotUsed = guiNotificationBlackSpotUsed.RaisedEvent as EventBlackSpotUsed;
					// An event of another type, or one without a victim, leaves the description as
					// it was.
					if (eventBlackSpotUsed != null && eventBlackSpotUsed.BlackSpotVictim != null)
					{
						// The colorized name is computed relative to the notification's player
						// empire.
						GuiEmpire guiEmpire = new GuiEmpire(eventBlackSpotUsed.BlackSpotVictim as Empire);
						Description.Text = guiNotification.FormatDescription(AgeLocalizer.Instance.LocalizeString(guiElement.Description).Replace("$EmpireName", guiEmpire.GetColorizedLocalizedName(guiNotificationBlackSpotUsed.PlayerEmpire, false)), base.GuiService);
					}
				}
			}
		}
	}
}
