/*
 * Notification for a dismantle device having started, at default priority, with its own panel and
 * an auto-popup setting read from the settings service.
 */
using Cyrotor.Unity.Framework;

public class GuiNotificationDismantleDeviceStarted : GuiNotificationDismantleDeviceUpdate
{
   public GuiNotificationDismantleDeviceStarted() : base()
   {
      this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationDismantleDeviceStarted;
      Priority = GuiNotificationPriority.Default;
      GuiNotificationPanelType = typeof(NotificationPanelDismantleDeviceStarted);
   }
}
