/*
 * Presents a downloadable content notification. The raised event's content name selects a GUI
 * element. That element's localized title fills the name, a lore key built from its name fills the
 * description, and its mood-sized icon becomes the main image.
 */
using System.Collections;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationPanelDownloadableContentPresentation : NotificationPanelBase
{
	public AgePrimitiveLabel Name;

	public AgePrimitiveLabel Description;

	public AgePrimitiveLabel ContentDescription;

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		autoPopupToggle.State = guiNotificationSettingsService.AutoPopupNotificationDownloadableContentPresentation;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		guiNotificationSettingsService.AutoPopupNotificationDownloadableContentPresentation = autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (guiNotification != null)
		{
			// The cast result is read on the next line without a null check, so this panel expects
			// only presentation notifications.
			GuiNotificationDownloadableContentPresentation notification = guiNotification as GuiNotificationDownloadableContentPresentation;
			EventDownloadableContentPresentation eventDownloadableContentPresentation = notification.RaisedEvent as EventDownloadableContentPresentation;
			SetHeader();
			if (eventDownloadableContentPresentation != null && GuiService.GuiPanelHelper.TryGetGuiElement(eventDownloadableContentPresentation.DownloadableContent.Name, out var element))
			{
				Name.Text = AgeLocalizer.Instance.LocalizeString(element.Title);
				// The lore key is the element name wrapped as "%" + name + "Lore", so an element
				// named Foo gives "%FooLore".
				Description.Text = AgeLocalizer.Instance.LocalizeString("%" + element.Name + "Lore");
				if (GuiService.GuiPanelHelper.TryGetTextureFromIcon(element, GuiPanel.IconSize.Mood, out var texture))
				{
					ImmersiveImage.Image = texture;
				}
				else
				{
					// Clearing the image when no icon is found stops art from an earlier
					// notification from staying on screen.
					ImmersiveImage.Image = null;
				}
				// The element description is assigned as it is, without the localizer call used
				// for the name and lore.
				ContentDescription.Text = element.Description;
			}
		}
	}
}
