/*
 * Low-priority notification for the start of a weather-control effect. Its description names the
 * weather preset through that preset's GuiElement title.
 */
using System;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationWeatherControlStarted : GuiNotification
{
	public GuiNotificationWeatherControlStarted()
	{
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationWeatherControlStarted;
		base.GuiNotificationPanelType = typeof(NotificationPanelWeatherControlStarted);
		base.Priority = GuiNotification.GuiNotificationPriority.Low;
	}

	public override string FormatDescription(string baseFormat, IGuiService guiService)
	{
		EventWeatherControlStarted eventWeatherControlStarted = base.RaisedEvent as EventWeatherControlStarted;
		GuiElement guiElement;
		// The key is Weather followed by the preset name; for example, preset Storm looks up
		// WeatherStorm. An unmatched key or a different event type gives an empty description.
		if (eventWeatherControlStarted != null && guiService.GuiPanelHelper.TryGetGuiElement("Weather" + eventWeatherControlStarted.PresetName, out guiElement))
		{
			// Every $WeatherEffect in the localized format is replaced by the localized element
			// title.
			return AgeLocalizer.Instance.LocalizeString(baseFormat).Replace("$WeatherEffect", AgeLocalizer.Instance.LocalizeString(guiElement.Title));
		}
		return string.Empty;
	}

	public override bool LoadEvent(Event raisedEvent)
	{
		// Other event types are rejected before the base load is called.
		return raisedEvent is EventWeatherControlStarted && base.LoadEvent(raisedEvent);
	}
}
