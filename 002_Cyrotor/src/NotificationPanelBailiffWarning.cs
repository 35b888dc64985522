/*
 * Shows a bailiff warning notification, with a title from the raised event's GUI element and a
 * fixed description key in a scroll view whose label is sized to fit its text. The auto-popup
 * toggle is bound to the bailiff warning setting.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationPanelBailiffWarning : NotificationPanelBase
{
	public AgeControlScrollView DescriptionSW;

	public AgePrimitiveLabel Description;

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		autoPopupToggle.State = guiNotificationSettingsService.AutoPopupNotificationBailiffWarning;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		guiNotificationSettingsService.AutoPopupNotificationBailiffWarning = autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (guiNotification != null && notificationItem != null)
		{
			GuiNotificationBailiffWarning guiNotificationBailiffWarning = guiNotification as GuiNotificationBailiffWarning;
			if (guiNotificationBailiffWarning != null)
			{
				GuiElement guiElement = default(GuiElement);
				if (base.GuiService.GuiPanelHelper.TryGetGuiElement(guiNotificationBailiffWarning.RaisedEvent.EventName, out guiElement))
				{
					Title.Text = guiElement.Description;
					Description.Text = "%NotificationBailiffWarningLongDescription";
					// The height is computed after the text is assigned because it uses the
					// label's line count: 5 lines of 20 units give 100, which is raised to the
					// viewport height if the viewport is taller; ResetUp then returns the view to
					// the top.
					Description.AgeTransform.Height = Mathf.Max(DescriptionSW.Viewport.Height, Description.Font.LineHeight * Description.TextLines.Count);
					DescriptionSW.ResetUp();
				}
			}
		}
	}
}
