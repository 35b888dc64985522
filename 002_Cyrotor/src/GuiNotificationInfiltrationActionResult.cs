/*
 * Wraps an EventInfiltrationActionResult as a low-priority notification that opens
 * NotificationPanelInfiltrationActionResult; the GUI element that supplies its text depends on
 * whether the action was suffered.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationInfiltrationActionResult : GuiNotification
{
	public GuiNotificationInfiltrationActionResult()
	{
		base.Priority = GuiNotificationPriority.Low;
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationInfiltrationActionResult;
		base.GuiNotificationPanelType = typeof(NotificationPanelInfiltrationActionResult);
	}

	public override string GetGuiElementName()
	{
		// A suffered result swaps in the fixed element name EventInfiltrationActionSuffered; any
		// other event keeps the base class's element name.
		if (base.RaisedEvent is EventInfiltrationActionResult && (base.RaisedEvent as EventInfiltrationActionResult).Suffered)
		{
			return "EventInfiltrationActionSuffered";
		}
		return base.GetGuiElementName();
	}

	public override bool LoadEvent(Cyrotor.Unity.Event.Event notification)
	{
		if (notification is EventInfiltrationActionResult)
		{
			EventInfiltrationActionResult eventInfiltrationActionResult = notification as EventInfiltrationActionResult;
			return eventInfiltrationActionResult != null && base.LoadEvent(notification);
		}
		return false;
	}
}
