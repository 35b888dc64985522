/// <summary>
/// Shared base for the dismantle device notifications; it adds nothing to GuiNotification.
/// </summary>
public class GuiNotificationDismantleDeviceUpdate : GuiNotification
{
   public GuiNotificationDismantleDeviceUpdate()
   {
   }
}
