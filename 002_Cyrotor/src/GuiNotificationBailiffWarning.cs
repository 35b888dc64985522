/*
 * Mid-priority bailiff warning that only sets its priority, auto-popup setting and panel type,
 * leaving event loading to the base.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;

public class GuiNotificationBailiffWarning : GuiNotification
{
	public GuiNotificationBailiffWarning()
	{
		base.Priority = GuiNotification.GuiNotificationPriority.Mid;
		this.autoshow = Cyrotor.Unity.Framework.Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationBailiffWarning;
		this.GuiNotificationPanelType = typeof(NotificationPanelBailiffWarning);
	}
}
