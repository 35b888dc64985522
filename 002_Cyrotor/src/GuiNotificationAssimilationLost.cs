/*
 * Notification for losing the assimilation of a minor faction. LoadEvent rejects events that name
 * no faction. FormatDescription inserts the faction's localized name into the localized format,
 * and falls back to a fixed message when the raised event or its faction is missing.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;

public class GuiNotificationAssimilationLost : GuiNotification
{
	public GuiNotificationAssimilationLost()
	{
		base.GuiNotificationPanelType = typeof(NotificationPanelAssimilationLost);
		this.autoshow = Cyrotor.Unity.Framework.Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationAssimilationLost;
	}

	public override string FormatDescription(string baseFormat, IGuiService guiService)
	{
		EventAssimilationLost eventAssimilationLost = base.RaisedEvent as EventAssimilationLost;
		if (eventAssimilationLost != null && eventAssimilationLost.MinorFaction != null)
		{
			// The format's {0} receives the minor faction's localized name.
			return string.Format(AgeLocalizer.Instance.LocalizeString(baseFormat), new object[1] { eventAssimilationLost.MinorFaction.LocalizedName });
		}
		// This fallback text is not localized.
		return "Invalid faction for assimilation lost";
	}

	public override bool LoadEvent(global::Cyrotor.Unity.Event.Event notification)
	{
		if (notification is EventAssimilationLost)
		{
			EventAssimilationLost eventAssimilationLost = notification as EventAssimilationLost;
			// An assimilation event with a null MinorFaction returns false without reaching the
			// base tutorial check.
			if (eventAssimilationLost != null && eventAssimilationLost.MinorFaction == null)
			{
				return false;
			}
			return base.LoadEvent(notification);
		}
		return false;
	}
}
