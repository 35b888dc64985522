using System;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;

/// <summary>
/// Low-priority notification for a used black spot. It accepts only EventBlackSpotUsed and builds
/// its text by replacing $EmpireName with the victim's colorized name.
/// </summary>
public class GuiNotificationBlackSpotUsed : GuiNotification
{
	public GuiNotificationBlackSpotUsed()
	{
		this.autoshow = Cyrotor.Unity.Framework.Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationBlackSpotUsed;
		this.GuiNotificationPanelType = typeof(NotificationPanelBlackSpotUsed);
		base.Priority = GuiNotification.GuiNotificationPriority.Low;
	}

	public override string FormatDescription(string baseFormat, IGuiService guiService)
	{
		EventBlackSpotUsed eventBlackSpotUsed = base.RaisedEvent as EventBlackSpotUsed;
		if (eventBlackSpotUsed != null)
		{
			// Coloring is relative to the empire stored on the event, not to the active player.
			Empire playerEmpire = eventBlackSpotUsed.Empire as Empire;
			GuiEmpire guiEmpire = new GuiEmpire(eventBlackSpotUsed.BlackSpotVictim as Empire);
			// Only the $EmpireName token is replaced; any other token in the format stays as
			// written.
			return AgeLocalizer.Instance.LocalizeString(baseFormat).Replace("$EmpireName", guiEmpire.GetColorizedLocalizedName(playerEmpire, false));
		}
		return string.Empty;
	}

	public override bool LoadEvent(global::Cyrotor.Unity.Event.Event raisedEvent)
	{
		// The && short-circuits, so the base tutorial check only runs for matching events.
		if (raisedEvent is EventBlackSpotUsed && base.LoadEvent(raisedEvent))
		{
			return true;
		}
		return false;
	}
}
