/*
 * Notification announcing progress toward a victory condition. Its title and description come from
 * the GuiElement named for this notification, filled with the condition's name, the alert index
 * and live progress values. LoadEvent stores the event, the GuiEmpire of the empire concerned and
 * the GuiElement. Title and Description read all three, so they are usable only after a successful
 * load.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationVictoryConditionAlert : GuiNotification
{
	/// <summary>
	/// Set by LoadEvent through TryGetGuiElement. Its Title and Description are format templates,
	/// not final text.
	/// </summary>
	private GuiElement notificationGuiElement;

	public GuiNotificationVictoryConditionAlert()
	{
		base.Priority = GuiNotification.GuiNotificationPriority.Medium;
		base.GuiNotificationPanelType = typeof(NotificationPanelVictoryConditionAlert);
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationVictoryConditionAlert;
	}

	public EventVictoryConditionAlert EventVictoryConditionAlert { get; private set; }

	public GuiEmpire GuiEmpire { get; private set; }

	public override string Title
	{
		get
		{
			string text = this.notificationGuiElement.Title;
			// When the alert concerns the player's own empire, You is appended to the template,
			// which selects a second-person string. For example, a title %Alert{0} becomes
			// %Alert{0}You before formatting.
			if (this.GuiEmpire.Empire == base.PlayerEmpire)
			{
				text += "You";
			}
			// The first pass fills {0} with the condition name and {1} with the alert index to
			// produce the localization key. The second pass fills {0} of the localized text with
			// the colored empire name.
			string content = string.Format(text, this.EventVictoryConditionAlert.VictoryCondition.Name, this.EventVictoryConditionAlert.Index);
			return string.Format(AgeLocalizer.Instance.LocalizeString(content), this.GuiEmpire.GetColorizedLocalizedName(base.PlayerEmpire, true));
		}
	}

	public string Description
	{
		get
		{
			string text = this.notificationGuiElement.Description;
			if (this.GuiEmpire.Empire == base.PlayerEmpire)
			{
				text += "You";
			}
			string content = string.Format(text, this.EventVictoryConditionAlert.VictoryCondition.Name, this.EventVictoryConditionAlert.Index);
			string description = string.Format(AgeLocalizer.Instance.LocalizeString(content), this.GuiEmpire.GetColorizedLocalizedNameAndFaction(base.PlayerEmpire, true));
			for (int i = 0; i < this.EventVictoryConditionAlert.VictoryCondition.Progression.Vars.Length; i++)
			{
				VictoryCondition.Progress.Variable variable = this.EventVictoryConditionAlert.VictoryCondition.Progression.Vars[i];
				// Format is compared case-insensitively. Any value other than percent or ceil
				// formats the number plainly.
				bool asPercent = variable.Format.ToLower() == "percent";
				bool asCeiled = variable.Format.ToLower() == "ceil";
				// Progression variables and status values are paired by position, so Variables is
				// indexed with the same i as Vars.
				string formattedValue = GuiFormater.FormatGui(this.EventVictoryConditionAlert.VictoryConditionStatus.Variables[i], asPercent, asCeiled, false, 1);
				// Each $Name placeholder is replaced by its formatted value; for example, a
				// variable named Count replaces $Count with the status value at the same index.
				description = description.Replace("$" + variable.Name, formattedValue);
			}
			return description;
		}
	}

	public override string FormatDescription(string baseFormat, IGuiService guiService)
	{
		return this.Description;
	}

	public override bool LoadEvent(Event notification)
	{
		// Assigned before the checks, so a rejected event of the right type stays referenced in
		// this property.
		this.EventVictoryConditionAlert = (notification as EventVictoryConditionAlert);
		if (this.EventVictoryConditionAlert != null && base.LoadEvent(notification))
		{
			// When the condition does not notify its own empire, an alert about the active
			// player's empire is rejected by comparing empire indices.
			if (!this.EventVictoryConditionAlert.VictoryCondition.NotifySelf)
			{
				IPlayerControllerRepositoryService playerControllerRepositoryService = this.Game.Services.GetService<IPlayerControllerRepositoryService>();
				if (playerControllerRepositoryService != null && playerControllerRepositoryService.ActivePlayerController != null && playerControllerRepositoryService.ActivePlayerController.Empire.Index == this.EventVictoryConditionAlert.Empire.Index)
				{
					return false;
				}
			}
			this.GuiEmpire = new GuiEmpire(this.EventVictoryConditionAlert.Empire);
			// The element name comes from GetGuiElementName. A missing element logs a warning and
			// rejects the event, so Title and Description are never reached without an element.
			if (!base.GuiService.GuiPanelHelper.TryGetGuiElement(this.GetGuiElementName(), out this.notificationGuiElement))
			{
				Diagnostics.LogWarning("Could not find GuiElement " + this.GetGuiElementName());
				return false;
			}
			return true;
		}
		return false;
	}

	public override void ReleaseEvent()
	{
		base.ReleaseEvent();
		this.GuiEmpire = null;
	}
}
