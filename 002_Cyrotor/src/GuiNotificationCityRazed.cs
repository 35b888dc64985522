/*
 * Mid-priority notification for a razed city. Loading requires a destroyer. The description picks
 * one of two localization keys by appending "MinorFaction" or "MajorEmpire" to the base format,
 * depending on whether the destroyer is a MinorEmpire.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;

public class GuiNotificationCityRazed : GuiNotification
{
	public GuiNotificationCityRazed()
	{
		this.autoshow = Cyrotor.Unity.Framework.Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationCityRazed;
		base.Priority = GuiNotification.GuiNotificationPriority.Mid;
		base.GuiNotificationPanelType = typeof(NotificationPanelCityRazed);
	}

	public override string FormatDescription(string baseFormat, IGuiService guiService)
	{
		EventCityRazed eventCityRazed = base.RaisedEvent as EventCityRazed;
		if (eventCityRazed != null && eventCityRazed.Region != null && eventCityRazed.Destroyer != null)
		{
			// With base key "X", a minor destroyer gives "XMinorFaction" and any other destroyer
			// gives "XMajorEmpire". {0} is the region name and {1} the destroyer name.
			if (eventCityRazed.Destroyer is MinorEmpire)
			{
				return string.Format(AgeLocalizer.Instance.LocalizeString(baseFormat + "MinorFaction"), new object[2] { eventCityRazed.Region.LocalizedName, eventCityRazed.Destroyer.LocalizedName });
			}
			return string.Format(AgeLocalizer.Instance.LocalizeString(baseFormat + "MajorEmpire"), new object[2] { eventCityRazed.Region.LocalizedName, eventCityRazed.Destroyer.LocalizedName });
		}
		return string.Empty;
	}

	public override bool LoadEvent(global::Cyrotor.Unity.Event.Event raisedEvent)
	{
		// The base tutorial check runs before the destroyer test, so an event can pass it and
		// still be rejected.
		if (raisedEvent is EventCityRazed && base.LoadEvent(raisedEvent))
		{
			EventCityRazed eventCityRazed = raisedEvent as EventCityRazed;
			if (eventCityRazed.Destroyer != null)
			{
				return true;
			}
			return false;
		}
		return false;
	}
}
