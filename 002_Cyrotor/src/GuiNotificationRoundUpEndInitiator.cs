/*
 * Round-up-end notification for the initiating side, shown at low priority with its own auto-popup
 * setting and panel. Event checks come from the base class.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationRoundUpEndInitiator : GuiNotificationRoundUpEndBase
{
	public GuiNotificationRoundUpEndInitiator()
	{
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationRoundUpEndInitiator;
		base.GuiNotificationPanelType = typeof(NotificationPanelRoundUpEndInitiator);
		base.Priority = GuiNotification.GuiNotificationPriority.Low;
	}
}
