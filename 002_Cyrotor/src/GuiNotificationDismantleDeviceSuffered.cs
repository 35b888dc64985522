/*
 * Dismantle device notification for the suffered case, at default priority, with its own panel and
 * auto-popup driven by the settings service.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class GuiNotificationDismantleDeviceSuffered : GuiNotificationDismantleDeviceUpdate
{
   public GuiNotificationDismantleDeviceSuffered() : base()
   {
      this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationDismantleDeviceSuffered;
      Priority = GuiNotificationPriority.Default;
      GuiNotificationPanelType = typeof(NotificationPanelDismantleDeviceSuffered);
   }
}
