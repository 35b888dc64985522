/*
 * Hero notification for a captured prisoner, shown in the shared NotificationPanelHeroUpdate, with
 * auto-popup from the player's settings.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationPrisonerCaptured : GuiNotificationHeroBase
{
	public GuiNotificationPrisonerCaptured()
	{
		base.GuiNotificationPanelType = typeof(NotificationPanelHeroUpdate);
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationPrisonerCaptured;
	}
}
