/*
 * Hero notification for a released prisoner, shown in the shared NotificationPanelHeroUpdate, with
 * auto-popup from the player's settings.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationPrisonerReleased : GuiNotificationHeroBase
{
	public GuiNotificationPrisonerReleased()
	{
		base.GuiNotificationPanelType = typeof(NotificationPanelHeroUpdate);
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationPrisonerReleased;
	}
}
