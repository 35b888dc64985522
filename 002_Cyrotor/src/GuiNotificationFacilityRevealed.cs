/*
 * Builds a stackable popup notification that gathers the points of interest carried by
 * facility-revealed events into one list. Each event passed to LoadEvent or AddEvent is checked by
 * type and handed to the base stackable loader. If that succeeds and the event carries a point of
 * interest, the point is appended to RevealedFacilities.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using System.Collections.Generic;

using Event = Cyrotor.Unity.Event.Event;

public class GuiNotificationFacilityRevealed : GuiStackableNotification
{
    public GuiNotificationFacilityRevealed()
    {
        this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationFacilityRevealed;
        base.GuiNotificationPanelType = typeof(NotificationPanelFacilityRevealed);
        base.Priority = GuiNotificationPriority.Normal;

        // Starts empty, so AddEvent can append to it without a null check.
        this.RevealedFacilities = new List<PointOfInterest>();
    }

    public List<PointOfInterest> RevealedFacilities
    {
        get;
        private set;
    }

    public override string FormatDescription(string baseFormat, IGuiService guiService)
    {
        GuiElement guiElement;
        // Looks up the GuiElement named after the raised event; when it is found, its localized
        // description is returned and baseFormat is ignored.
        if (base.GuiService.GuiPanelHelper.TryGetGuiElement(base.RaisedEvent.EventName, out guiElement))
        {
            string description = AgeLocalizer.Instance.LocalizeString(guiElement.Description);
            return description;
        }

        return base.FormatDescription(baseFormat, guiService);
    }

    public override bool AddEvent(Event raisedEvent)
    {
        // The base loader must accept the event before anything is recorded. A wrong event type, a
        // failed base load or a missing point of interest all return false and leave the list
        // unchanged.
        if (raisedEvent is EventFacilityRevealed && base.LoadEvent(raisedEvent))
        {
            var faction = raisedEvent as EventFacilityRevealed;
            if (faction != null && faction.PointOfInterest != null)
            {
                this.RevealedFacilities.Add(faction.PointOfInterest);
                return true;
            }
        }

        return false;
    }

    public override bool LoadEvent(Event raisedEvent)
    {
        // Loading goes through AddEvent, so the first event is recorded exactly the way later
        // stacked ones are.
        return this.AddEvent(raisedEvent);
    }
}
