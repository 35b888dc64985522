/*
 * Defines a notification for the first oceanic region controlled. LoadEvent validates the event
 * and stores its region and world position, then hands the event to the base loader. Title and
 * FormatDescription then insert the region's localized name into their localized templates.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;

using Event = Cyrotor.Unity.Event.Event;

public class GuiNotificationFirstOceanicRegionControlled : GuiNotification
{
    /// <summary>
    /// Holds the auto-popup preference read at construction, because autoshow is reassigned on
    /// every load.
    /// </summary>
    private bool autoShowSetting;

    public GuiNotificationFirstOceanicRegionControlled()
    {
        this.autoshow = Cyrotor.Unity.Framework.Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationFirstOceanicRegionControlled;
        this.autoShowSetting = this.autoshow;
        base.GuiNotificationPanelType = typeof(NotificationPanelFirstOceanicRegionControlled);
    }

    public override string Title
    {
        get
        {
            GuiElement guiElement;
            if (!base.GuiService.GuiPanelHelper.TryGetGuiElement(this.GetGuiElementName(), out guiElement))
            {
                // When no GuiElement matches, the title shows this placeholder with the element
                // name instead of failing.
                return string.Format("Missing GuiElement {0}", this.GetGuiElementName());
            }

            return string.Format(AgeLocalizer.Instance.LocalizeString(guiElement.Title), this.Region.LocalizedName);
        }
    }

    public Region Region
    {
        get;
        private set;
    }

    public WorldPosition WorldPosition
    {
        get;
        private set;
    }

    public override string FormatDescription(string baseFormat, IGuiService guiService)
    {
        return string.Format(AgeLocalizer.Instance.LocalizeString(baseFormat), this.Region.LocalizedName);
    }

    public override bool LoadEvent(Event notification)
    {
        if (notification is EventFirstOceanicRegionControlled)
        {
            var e = notification as EventFirstOceanicRegionControlled;

            if (e != null)
            {
                IGameService gameService = Services.GetService<IGameService>();
                // Rejects the event before any state changes unless a running Game exists and the
                // event names both a region and an empire.
                if (gameService == null || !(gameService.Game is global::Game) || e.Region == null || e.Empire == null)
                {
                    return false;
                }

                // Restores the stored preference on every accepted load, so each load starts from
                // the user's setting.
                this.autoshow = this.autoShowSetting;
                this.Region = e.Region;
                this.WorldPosition = e.WorldPosition;
            }

            return base.LoadEvent(notification);
        }

        return false;
    }
}
