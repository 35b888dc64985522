/*
 * Configures the pillage-update notification for a started pillage: medium priority,
 * NotificationPanelPillageStarted, and auto-popup from the player's settings.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationPillageStarted : GuiNotificationPillageUpdate
{
	public GuiNotificationPillageStarted()
	{
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationPillageStarted;
		base.Priority = GuiNotificationPriority.Medium;
		base.GuiNotificationPanelType = typeof(NotificationPanelPillageStarted);
	}
}
