/*
 * Defines the notification for a hero recovering. It uses the shared hero panel type and its own
 * auto-popup setting, and all loading and formatting come from GuiNotificationHeroBase.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;

using Event = Cyrotor.Unity.Event.Event;

public class GuiNotificationHeroRecovered : GuiNotificationHeroBase
{
    public GuiNotificationHeroRecovered()
    {
        base.GuiNotificationPanelType = typeof(NotificationPanelHeroUpdate);

        this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationHeroRecovered;
    }
}
