/*
 * Notification for attitude feedback sent by an AI empire. LoadEvent stores the event and wraps
 * the sending empire in a GuiEmpire. FormatDescription then inserts that empire's colorized name,
 * and GetSpecificLocalizationKey returns the feedback string the event carries. Both read state
 * that LoadEvent sets, so loading must succeed before either is called.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class GuiNotificationAIAttitudeFeedbackReceived : GuiNotificationDiplomaticInteraction
{
	private EventAIAttitudeFeedbackReceived eventAIAttitudeFeedbackReceived;

	public GuiNotificationAIAttitudeFeedbackReceived()
	{
		// The priority is fixed at low, while auto-popup follows the user's notification settings.
		base.Priority = GuiNotification.GuiNotificationPriority.Low;
		this.autoshow = Cyrotor.Unity.Framework.Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationAIAttitudeFeedbackReceived;
		this.GuiNotificationPanelType = typeof(NotificationPanelDiplomaticInteraction);
	}

	public override string FormatDescription(string baseFormat, IGuiService guiService)
	{
		// The single placeholder {0} receives the sender's name, colored as seen by the player's
		// empire.
		return string.Format(AgeLocalizer.Instance.LocalizeString(baseFormat), new object[1] { base.OtherGuiEmpire.GetColorizedLocalizedName(base.PlayerEmpire, false) });
	}

	public override bool LoadEvent(global::Cyrotor.Unity.Event.Event notification)
	{
		this.eventAIAttitudeFeedbackReceived = notification as EventAIAttitudeFeedbackReceived;
		// Wrong event types and events without a sender are rejected before OtherGuiEmpire is
		// built.
		if (this.eventAIAttitudeFeedbackReceived == null || this.eventAIAttitudeFeedbackReceived.EmpireWhichSendTheFeedback == null)
		{
			return false;
		}
		base.OtherGuiEmpire = new GuiEmpire(this.eventAIAttitudeFeedbackReceived.EmpireWhichSendTheFeedback);
		return base.LoadEvent(notification);
	}

	public override string GetSpecificLocalizationKey()
	{
		// This relies on LoadEvent having stored the event; before that the field is null.
		return this.eventAIAttitudeFeedbackReceived.FeedbackLocalizationString;
	}
}
