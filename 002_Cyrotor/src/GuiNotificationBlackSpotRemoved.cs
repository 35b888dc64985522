/*
 * Low-priority notification for a removed black spot. Loading requires the matching event type and
 * then passes through the base tutorial check. The description replaces $EmpireName in the
 * localized format with the victim empire's name, colored as seen from the event's empire.
 */
using System;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;

public class GuiNotificationBlackSpotRemoved : GuiNotification
{
	public GuiNotificationBlackSpotRemoved()
	{
		this.autoshow = Cyrotor.Unity.Framework.Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationBlackSpotRemoved;
		this.GuiNotificationPanelType = typeof(NotificationPanelBlackSpotRemoved);
		base.Priority = GuiNotification.GuiNotificationPriority.Low;
	}

	public override string FormatDescription(string baseFormat, IGuiService guiService)
	{
		EventBlackSpotRemoved eventBlackSpotRemoved = base.RaisedEvent as EventBlackSpotRemoved;
		if (eventBlackSpotRemoved != null)
		{
			// The event's own Empire is the viewer for coloring, rather than PlayerEmpire.
			Empire playerEmpire = eventBlackSpotRemoved.Empire as Empire;
			GuiEmpire guiEmpire = new GuiEmpire(eventBlackSpotRemoved.BlackSpotVictim as Empire);
			return AgeLocalizer.Instance.LocalizeString(baseFormat).Replace("$EmpireName", guiEmpire.GetColorizedLocalizedName(playerEmpire, false));
		}
		// An empty description is returned when the raised event is not of this type.
		return string.Empty;
	}

	public override bool LoadEvent(global::Cyrotor.Unity.Event.Event raisedEvent)
	{
		if (raisedEvent is EventBlackSpotRemoved && base.LoadEvent(raisedEvent))
		{
			return true;
		}
		return false;
	}
}
