/*
 * Notification for a village converted by another empire in a region that has a city; the
 * description names the region and the converter. LoadEvent filters the event, and
 * FormatDescription reads it back through RaisedEvent.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationVillageConverted : GuiNotification
{
	public GuiNotificationVillageConverted()
	{
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationVillageConverted;
		base.Priority = GuiNotification.GuiNotificationPriority.Medium;
		base.GuiNotificationPanelType = typeof(NotificationPanelVillageConverted);
	}

	public override string FormatDescription(string baseFormat, IGuiService guiService)
	{
		EventVillageConverted eventVillageConverted = base.RaisedEvent as EventVillageConverted;
		// Without a region or a converter, the description is empty rather than the base text.
		if (eventVillageConverted != null && eventVillageConverted.Village.Region != null && eventVillageConverted.Village.Converter != null)
		{
			// {0} receives the region's localized name and {1} the converter's localized name.
			return string.Format(AgeLocalizer.Instance.LocalizeString(baseFormat), eventVillageConverted.Village.Region.LocalizedName, eventVillageConverted.Village.Converter.LocalizedName);
		}
		return string.Empty;
	}

	public override bool LoadEvent(Event raisedEvent)
	{
		if (raisedEvent is EventVillageConverted && base.LoadEvent(raisedEvent))
		{
			EventVillageConverted eventVillageConverted = raisedEvent as EventVillageConverted;
			// Rejected when the region has no city or when the converter is the event's own
			// empire.
			if (eventVillageConverted.Village != null && eventVillageConverted.Village.Region.City != null && eventVillageConverted.Village.Converter != eventVillageConverted.Empire)
			{
				return true;
			}
		}
		return false;
	}
}
