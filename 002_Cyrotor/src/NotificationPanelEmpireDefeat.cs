/*
 * Shows an empire defeat notification. It formats the event's description into a scrollable label
 * and rewrites the title with the eliminated empire's colorized name. It also shows that empire's
 * faction defeat art. The auto-popup toggle uses its own setting in the notification settings
 * service.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class NotificationPanelEmpireDefeat : NotificationPanelBase
{
	public AgeControlScrollView DescriptionSW;

	public AgePrimitiveLabel Description;

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		autoPopupToggle.State = guiNotificationSettingsService.AutoPopupNotificationEmpireDefeat;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		guiNotificationSettingsService.AutoPopupNotificationEmpireDefeat = autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (guiNotification != null && notificationItem != null)
		{
			SetHeader();
			if (guiNotification is GuiNotificationEmpireDefeat guiNotificationEmpireDefeat)
			{
				GuiElement element;
				if (GuiService.GuiPanelHelper.TryGetGuiElement(guiNotificationEmpireDefeat.RaisedEvent.EventName, out element))
				{
					Description.Text = guiNotificationEmpireDefeat.FormatDescription(element.Description, GuiService);
					// Height is the larger of the viewport height and the line height times the
					// line count. For example, 20-unit lines times 12 lines is 240, which beats a
					// 200 viewport and lets the view scroll.
					Description.AgeTransform.Height = Mathf.Max(DescriptionSW.Viewport.Height, Description.Font.LineHeight * Description.TextLines.Count);
				}
				// Title and image change only when the raised event is an elimination that names
				// an empire.
				if (guiNotificationEmpireDefeat.RaisedEvent is EventEmpireEliminated eventEmpireEliminated && eventEmpireEliminated.EliminatedEmpire != null)
				{
					GuiEmpire guiEmpire = new GuiEmpire(eventEmpireEliminated.EliminatedEmpire as Empire);
					// The current title text is used as a localization key whose string takes the
					// eliminated empire's name, colorized relative to the player's empire, as its
					// format argument.
					Title.Text = AdaptColorsToTitleBackground(string.Format(AgeLocalizer.Instance.LocalizeString(Title.Text), guiEmpire.GetColorizedLocalizedName(guiNotificationEmpireDefeat.PlayerEmpire)));
					ImmersiveImage.Image = guiEmpire.GuiFaction.GetImageTexture(GuiPanel.IconSize.MoodDefeat);
				}
			}
		}
	}
}
