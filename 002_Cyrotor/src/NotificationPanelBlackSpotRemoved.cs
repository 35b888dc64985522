/*
 * Shows a black spot removed notification. After the base show and SetHeader, it localizes the
 * description of the raised event's GUI element and replaces $EmpireName with the victim empire's
 * colorized name. The result then goes through the notification's FormatDescription. The
 * auto-popup toggle is bound to the black spot removed setting.
 */
using System.Collections;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationPanelBlackSpotRemoved : NotificationPanelBase
{

	public AgePrimitiveLabel Description;

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		autoPopupToggle.State = guiNotificationSettingsService.AutoPopupNotificationBlackSpotRemoved;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		guiNotificationSettingsService.AutoPopupNotificationBlackSpotRemoved = autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (guiNotification != null && notificationItem != null)
		{
			SetHeader();
			GuiNotificationBlackSpotRemoved guiNotificationBlackSpotRemoved = guiNotification as GuiNotificationBlackSpotRemoved;
			if (guiNotificationBlackSpotRemoved != null)
			{
				GuiElement guiElement = default(GuiElement);
				if (base.GuiService.GuiPanelHelper.TryGetGuiElement(guiNotification.RaisedEvent.EventName, out guiElement))
				{
					EventBlackSpotRemoved eventBlackSpotRemoved = guiNotificationBlackSpotRemoved.RaisedEvent as EventBlackSpotRemoved;
					// The description stays unchanged when the event is of another type or has no
					// victim.
					if (eventBlackSpotRemoved != null && eventBlackSpotRemoved.BlackSpotVictim != null)
					{
						// The victim is cast to Empire for GuiEmpire, and its name is colorized
						// relative to the notification's player empire.
						GuiEmpire guiEmpire = new GuiEmpire(eventBlackSpotRemoved.BlackSpotVictim as Empire);
						Description.Text = guiNotification.FormatDescription(AgeLocalizer.Instance.LocalizeString(guiElement.Description).Replace("$EmpireName", guiEmpire.GetColorizedLocalizedName(guiNotificationBlackSpotRemoved.PlayerEmpire, false)), base.GuiService);
					}
				}
			}
		}
	}
}
