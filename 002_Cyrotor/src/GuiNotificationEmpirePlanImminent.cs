/*
 * Warns at low priority that an empire plan is imminent, placing the event's turn count into the
 * localized description.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationEmpirePlanImminent : GuiNotification
{
   #region Constructor
   
	/// <summary>
	/// Initializes a new instance of the <see cref="GuiNotificationEmpirePlanImminent"/> class.
	/// </summary>
	public GuiNotificationEmpirePlanImminent()
	{
	   Priority = GuiNotificationPriority.Low;
		this.GuiNotificationPanelType = typeof(NotificationPanelEmpirePlanImminent);
      this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationEmpirePlanImminent;
	}
	#endregion

	#region GuiNotification overrides
	public override string FormatDescription(string baseFormat, IGuiService guiService)
	{
		EventEmpirePlanImminent eventEmpirePlanImminent = this.RaisedEvent as EventEmpirePlanImminent;
		
		if (eventEmpirePlanImminent != null)
		{
			// NumberOfTurns is converted to a string and becomes {0}; an empty string is returned
			// when no such event was raised.
			return string.Format(AgeLocalizer.Instance.LocalizeString(baseFormat), eventEmpirePlanImminent.NumberOfTurns.ToString());
		}
		
		return string.Empty;
	}

	public override bool LoadEvent(Event raisedEvent)
	{
		// Only EventEmpirePlanImminent events reach the base class check.
		if (raisedEvent is EventEmpirePlanImminent && base.LoadEvent(raisedEvent))
		{
			return true;
		}
		
		return false;
	}
	#endregion
}
