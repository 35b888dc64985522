/*
 * Notification for season changes. It keeps the season and the end-of-eclipse flag from the event
 * and uses them to choose the GuiElement that describes it. LoadEvent must run first, so that
 * Season and ShowingEnd are set before GetGuiElementName is called.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationSeasonChange : GuiNotification
{
	public Season Season { get; protected set; }

	public bool ShowingEnd { get; private set; }

	public GuiNotificationSeasonChange()
	{
		base.GuiNotificationPanelType = typeof(NotificationPanelSeasonChange);
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationSeasonChange;
	}

	public override string FormatDescription(string baseFormat, IGuiService guiService)
	{
		string text = AgeLocalizer.Instance.LocalizeString(baseFormat);
		// With advanced seasons on, the difficulty title key is built from the registry value; for
		// example, a value Hard gives %GameOptionSeasonDifficultyHardTitle. Otherwise the vanilla
		// title is used.
		if (Application.Registry.GetValue<bool>(SeasonManager.Registers.AdvancedSeasons, false))
		{
			text = text.Replace("$WinterDifficulty", AgeLocalizer.Instance.LocalizeString("%GameOptionSeasonDifficulty" + Application.Registry.GetValue(SeasonManager.Registers.SeasonDifficulty) + "Title"));
		}
		else
		{
			text = text.Replace("$WinterDifficulty", AgeLocalizer.Instance.LocalizeString("%GameOptionSeasonDifficultyVanillaTitle"));
		}
		return text;
	}

	public override string GetGuiElementName()
	{
		// The element name is the event name plus the season type, or the event name plus
		// EclipseEnd when the end is being shown.
		if (!this.ShowingEnd)
		{
			return base.RaisedEvent.EventName + this.Season.SeasonDefinition.SeasonType;
		}
		return base.RaisedEvent.EventName + "EclipseEnd";
	}

	public override bool LoadEvent(Event notification)
	{
		if (notification is EventSeasonChange)
		{
			EventSeasonChange eventSeasonChange = notification as EventSeasonChange;
			// Events without a season, or raised during season initialization, are rejected before
			// the base load.
			if (eventSeasonChange.Season != null && !eventSeasonChange.IsSeasonInitialization)
			{
				this.Season = eventSeasonChange.Season;
				this.ShowingEnd = eventSeasonChange.ShowingEnd;
				return base.LoadEvent(notification);
			}
		}
		return false;
	}

	public override void ReleaseEvent()
	{
		base.ReleaseEvent();
		// ShowingEnd keeps its last value until the next load overwrites it.
		this.Season = null;
	}
}
