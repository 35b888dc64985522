/*
 * Round-up-end notification for the targeted side, shown at low priority with its own auto-popup
 * setting and panel. Event checks come from the base class.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationRoundUpEndTarget : GuiNotificationRoundUpEndBase
{
	public GuiNotificationRoundUpEndTarget()
	{
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationRoundUpEndTarget;
		base.GuiNotificationPanelType = typeof(NotificationPanelRoundUpEndTarget);
		base.Priority = GuiNotification.GuiNotificationPriority.Low;
	}
}
