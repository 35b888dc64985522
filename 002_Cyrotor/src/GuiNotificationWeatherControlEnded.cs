/*
 * Low-priority notification for the end of a weather-control effect. Its description names the
 * weather preset through that preset's GuiElement title.
 */
using System;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationWeatherControlEnded : GuiNotification
{
	public GuiNotificationWeatherControlEnded()
	{
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationWeatherControlEnded;
		base.GuiNotificationPanelType = typeof(NotificationPanelWeatherControlEnded);
		base.Priority = GuiNotification.GuiNotificationPriority.Low;
	}

	public override string FormatDescription(string baseFormat, IGuiService guiService)
	{
		EventWeatherControlEnded eventWeatherControlEnded = base.RaisedEvent as EventWeatherControlEnded;
		GuiElement guiElement;
		// The GuiElement key is Weather plus the preset name; for example, preset Storm looks up
		// WeatherStorm. Without a match, or for another event type, the description is empty.
		if (eventWeatherControlEnded != null && guiService.GuiPanelHelper.TryGetGuiElement("Weather" + eventWeatherControlEnded.PresetName, out guiElement))
		{
			// The localized element title replaces every $WeatherEffect in the localized format.
			return AgeLocalizer.Instance.LocalizeString(baseFormat).Replace("$WeatherEffect", AgeLocalizer.Instance.LocalizeString(guiElement.Title));
		}
		return string.Empty;
	}

	public override bool LoadEvent(Event raisedEvent)
	{
		// Only this event type reaches the base load, and the base load's result is returned
		// unchanged.
		return raisedEvent is EventWeatherControlEnded && base.LoadEvent(raisedEvent);
	}
}
