/*
 * Notification for a successful dismantle device, at low priority, shown in its own panel, with
 * auto-popup taken from the settings service.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class GuiNotificationDismantleDeviceSucceed : GuiNotificationDismantleDeviceUpdate
{
   public GuiNotificationDismantleDeviceSucceed() : base()
   {
      this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationDismantleDeviceSucceed;
      Priority = GuiNotificationPriority.Low;
      GuiNotificationPanelType = typeof(NotificationPanelDismantleDeviceSucceed);
   }
}
