/*
 * Configures the pillage-update notification for a successful pillage: low priority,
 * NotificationPanelPillageSucceed, and auto-popup from the player's settings.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationPillageSucceed : GuiNotificationPillageUpdate
{
	public GuiNotificationPillageSucceed()
	{
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationPillageSucceed;
		base.Priority = GuiNotificationPriority.Low;
		base.GuiNotificationPanelType = typeof(NotificationPanelPillageSucceed);
	}
}
