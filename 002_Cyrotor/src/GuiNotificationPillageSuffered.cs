/*
 * Configures the pillage-update notification for a suffered pillage: medium priority,
 * NotificationPanelPillageSuffered, and auto-popup from the player's settings.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationPillageSuffered : GuiNotificationPillageUpdate
{
	public GuiNotificationPillageSuffered()
	{
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationPillageSuffered;
		base.Priority = GuiNotificationPriority.Medium;
		base.GuiNotificationPanelType = typeof(NotificationPanelPillageSuffered);
	}
}
