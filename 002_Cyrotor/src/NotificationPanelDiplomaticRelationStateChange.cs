/*
 * Fills a diplomatic relation change notification when it is shown. After the base show finishes,
 * it formats the raised event's description into a scrollable label. It then uses the other
 * empire's faction mood art as the main image. It also looks up GUI elements for the previous and
 * new relation states to fill their titles, tooltips and small icons. The auto-popup toggle reads
 * and writes a setting in the notification settings service that belongs only to this notification
 * kind.
 */
using System.Collections;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationPanelDiplomaticRelationStateChange : NotificationPanelBase
{
	public AgeTransform DescriptionGroup;

	public AgeControlScrollView DescriptionSW;

	public AgePrimitiveLabel Description;

	public AgePrimitiveImage PreviousRelationIcon;

	public AgePrimitiveLabel PreviousRelationTitle;

	public AgePrimitiveImage NewRelationIcon;

	public AgePrimitiveLabel NewRelationTitle;

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		// Replaces the toggle state set by the base with the setting for diplomatic relation
		// changes.
		autoPopupToggle.State = guiNotificationSettingsService.AutoPopupNotificationDiplomaticRelationStateChange;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		guiNotificationSettingsService.AutoPopupNotificationDiplomaticRelationStateChange = autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		// The base show runs to completion before the fields checked below are read.
		yield return base.OnShow(parameters);
		if (guiNotification != null && notificationItem != null)
		{
			SetHeader();
			GuiNotificationDiplomaticRelationStateChange guiNotificationDiplomaticRelationStateChange = guiNotification as GuiNotificationDiplomaticRelationStateChange;
			if (guiNotificationDiplomaticRelationStateChange != null)
			{
				GuiElement element;
				// The description element is looked up by the raised event's name; if none
				// matches, the label keeps its earlier text and height.
				if (GuiService.GuiPanelHelper.TryGetGuiElement(guiNotificationDiplomaticRelationStateChange.RaisedEvent.EventName, out element))
				{
					Description.Text = guiNotificationDiplomaticRelationStateChange.FormatDescription(element.Description, GuiService);
					// The label is at least the scroll view's viewport height, and grows to fit its text.
					Description.AgeTransform.Height = Mathf.Max(DescriptionSW.Viewport.Height, Description.Font.LineHeight * Description.TextLines.Count);
				}
				EventDiplomaticRelationStateChange eventDiplomaticRelationStateChange = guiNotificationDiplomaticRelationStateChange.RaisedEvent as EventDiplomaticRelationStateChange;
				// Title, image and both relation widgets change only when the event is a relation
				// change that names the other empire; otherwise they keep their earlier values.
				if (eventDiplomaticRelationStateChange != null && eventDiplomaticRelationStateChange.EmpireWithWhichTheStatusChange != null)
				{
					GuiEmpire guiEmpire = new GuiEmpire(eventDiplomaticRelationStateChange.EmpireWithWhichTheStatusChange);
					Title.Text = AdaptColorsToTitleBackground(guiNotificationDiplomaticRelationStateChange.Title);
					ImmersiveImage.Image = guiEmpire.GuiFaction.GetImageTexture(GuiPanel.IconSize.Mood);
					if (GuiService.GuiPanelHelper.TryGetGuiElement(eventDiplomaticRelationStateChange.PreviousDiplomaticRelationStateName, out element))
					{
						PreviousRelationTitle.Text = element.Title;
						PreviousRelationTitle.AgeTransform.AgeTooltip.Content = element.Description;
						// The title's tooltip content is set first and then copied, so the icon
						// and the title show the same description.
						PreviousRelationIcon.AgeTransform.AgeTooltip.Copy(PreviousRelationTitle.AgeTransform.AgeTooltip);
						// When no small icon texture is found, the icon keeps whatever image it
						// had before.
						if (GuiService.GuiPanelHelper.TryGetTextureFromIcon(element, GuiPanel.IconSize.Small, out var texture))
						{
							PreviousRelationIcon.Image = texture;
						}
					}
					// The same element variable is reused here, and this lookup overwrites the
					// previous state's element.
					if (GuiService.GuiPanelHelper.TryGetGuiElement(eventDiplomaticRelationStateChange.DiplomaticRelationStateName, out element))
					{
						NewRelationTitle.Text = element.Title;
						NewRelationTitle.AgeTransform.AgeTooltip.Content = element.Description;
						NewRelationIcon.AgeTransform.AgeTooltip.Copy(NewRelationTitle.AgeTransform.AgeTooltip);
						if (GuiService.GuiPanelHelper.TryGetTextureFromIcon(element, GuiPanel.IconSize.Small, out var texture))
						{
							NewRelationIcon.Image = texture;
						}
					}
				}
			}
		}
	}
}
