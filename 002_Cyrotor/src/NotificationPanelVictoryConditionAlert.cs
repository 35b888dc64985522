/*
 * Notification panel for a victory-condition alert. On show it copies the alert's title and
 * description and sizes the description label. It then picks an immersive image: the alert's own
 * ImagePath when set, or else a dynamic texture path built from the empire's faction affinity and
 * the victory condition name. When no texture is found at that path, it falls back to the
 * faction's MoodVictory image.
 */
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.Simulation;
using Cyrotor.Unity.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NotificationPanelVictoryConditionAlert : NotificationPanelBase
{
	public AgeControlScrollView DescriptionSW;

	public AgePrimitiveLabel Description;

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		autoPopupToggle.State = guiNotificationSettingsService.AutoPopupNotificationVictoryConditionAlert;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		guiNotificationSettingsService.AutoPopupNotificationVictoryConditionAlert = autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (guiNotification != null && notificationItem != null)
		{
			SetHeader();
			GuiNotificationVictoryConditionAlert guiNotificationVictoryConditionAlert = guiNotification as GuiNotificationVictoryConditionAlert;
			if (guiNotificationVictoryConditionAlert != null)
			{
				Title.Text = guiNotificationVictoryConditionAlert.Title;
				Description.Text = guiNotificationVictoryConditionAlert.Description;
				// The label is at least the scroll view's viewport height, and grows to fit its text.
				Description.AgeTransform.Height = Mathf.Max(DescriptionSW.Viewport.Height, Description.Font.LineHeight * Description.TextLines.Count);
				// The event's Index picks which of the victory condition's alerts was raised.
				VictoryCondition.Alert alert = guiNotificationVictoryConditionAlert.EventVictoryConditionAlert.VictoryCondition.Alerts[guiNotificationVictoryConditionAlert.EventVictoryConditionAlert.Index];
				string imagePath;
				if (!string.IsNullOrEmpty(alert.ImagePath))
				{
					imagePath = alert.ImagePath;
				}
				else
				{
					// The affinity mapping name has "AffinityMapping" removed; it is then placed
					// between the fixed prefix and "MoodVictory", with the condition name last.
					imagePath = string.Concat(new object[4]
					{
						"Gui/DynamicBitmaps/Factions/majorFaction",
						guiNotificationVictoryConditionAlert.GuiEmpire.GuiFaction.Faction.AffinityMapping.Name.ToString().Replace("AffinityMapping", string.Empty),
						"MoodVictory",
						guiNotificationVictoryConditionAlert.EventVictoryConditionAlert.VictoryCondition.Name
					});
				}
				ImmersiveImage.Image = AgeManager.Instance.FindDynamicTexture(imagePath);
				// Falls back whenever FindDynamicTexture returns null, whether the path came from
				// ImagePath or was built above.
				if (ImmersiveImage.Image == null)
				{
					ImmersiveImage.Image = guiNotificationVictoryConditionAlert.GuiEmpire.GuiFaction.GetImageTexture(GuiPanel.IconSize.MoodVictory);
				}
			}
		}
	}
}
