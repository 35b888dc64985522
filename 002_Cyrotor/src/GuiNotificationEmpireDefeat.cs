/*
 * Reports the elimination of an empire, filling the description and list title from the loaded
 * EventEmpireEliminated.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class GuiNotificationEmpireDefeat : GuiNotification
{
	public GuiNotificationEmpireDefeat()
	{
	   Priority = GuiNotificationPriority.Default;
		this.GuiNotificationPanelType = typeof(NotificationPanelEmpireDefeat);
      this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationEmpireDefeat;
	}

	#region GuiNotification overrides
	/// <summary>
	/// End of turn is held back until the player has read this notification.
	/// </summary>
	public override bool CanProcessEndTurn()
	{
		return !this.Unread;
	}

	public override string FormatDescription(string baseFormat, IGuiService guiService)
	{
		EventEmpireEliminated eventEmpireDefeated = this.RaisedEvent as EventEmpireEliminated;

		if (eventEmpireDefeated != null && eventEmpireDefeated.EliminatedEmpire != null)
		{
			Empire empire = eventEmpireDefeated.EliminatedEmpire as Empire;
			// Fills {0} with the eliminated empire's localized name and {1} with its faction's
			// name.
			return string.Format(AgeLocalizer.Instance.LocalizeString(baseFormat), empire.LocalizedName, empire.Faction.LocalizedName);
		}

		// Without an eliminated empire, the description is empty rather than an unformatted format
		// string.
		return string.Empty;
	}

	public override string FormatNotificationItemTitle(string baseFormat, IGuiService guiService)
	{
		EventEmpireEliminated eventEmpireDefeated = this.RaisedEvent as EventEmpireEliminated;

		if (eventEmpireDefeated != null && eventEmpireDefeated.EliminatedEmpire != null)
		{
			GuiEmpire empire = new GuiEmpire(eventEmpireDefeated.EliminatedEmpire as Empire);
			// The title uses the colorized name relative to the player's empire, and
			// AdaptColorsToTitleBackground then adjusts it for the title background.
			return this.AdaptColorsToTitleBackground(string.Format(AgeLocalizer.Instance.LocalizeString(baseFormat), empire.GetColorizedLocalizedName(PlayerEmpire, false)));
		}

		return string.Empty;
	}

	public override bool LoadEvent(Event notification)
	{
		return notification is EventEmpireEliminated && base.LoadEvent(notification);
	}
	#endregion
}
