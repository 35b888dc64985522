using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

/// <summary>
/// Notification of an encounter of the player's empire: while it is set up (its panel lets the
/// player choose how to take part), and once its battle has ended (its panel shows the outcome).
/// It lists the garrisons of each side, kept up to date as contenders join or leave; the setup
/// notification goes once the encounter leaves its setup.
/// </summary>
public class GuiNotificationEncounter : GuiNotification
{
	public GuiNotificationEncounter()
	{
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationEncounter;
		base.Priority = GuiNotification.GuiNotificationPriority.High;
		this.AlliedGuiGarrisons = new List<GuiGarrison>();
		this.EnemyGuiGarrisons = new List<GuiGarrison>();
	}

	public Encounter Encounter { get; private set; }

	public EncounterState EncounterState { get; private set; }

	/// <summary>
	/// The garrisons on the side of the player's empire (its own first).
	/// </summary>
	public List<GuiGarrison> AlliedGuiGarrisons { get; private set; }

	public List<GuiGarrison> EnemyGuiGarrisons { get; private set; }

	/// <summary>
	/// The encounter must be decided on before the turn ends.
	/// </summary>
	public override bool CanProcessEndTurn()
	{
		return this.EncounterState != EncounterState.Setup;
	}

	/// <summary>
	/// The description names the first enemy empire.
	/// </summary>
	public override string FormatDescription(string baseFormat, IGuiService guiService)
	{
		Empire empire = this.GetEventEmpire();
		if (this.Encounter != null && empire != null)
		{
			Contender enemy = this.Encounter.GetFirstEnemyContenderFromEmpire(empire);
			if (enemy != null && enemy.Empire != null)
			{
				return string.Format(AgeLocalizer.Instance.LocalizeString(baseFormat), new GuiEmpire(enemy.Empire).GetColorizedLocalizedName(base.PlayerEmpire, false));
			}
		}

		return base.FormatDescription(baseFormat, guiService);
	}

	/// <summary>
	/// One GUI element for each state notified.
	/// </summary>
	public override string GetGuiElementName()
	{
		return base.GetGuiElementName() + this.EncounterState.ToString();
	}

	/// <summary>
	/// Only the setup of an encounter and the end of its battle are notified.
	/// </summary>
	public override bool LoadEvent(Event notification)
	{
		EventEncounterStateChange eventEncounterStateChange = notification as EventEncounterStateChange;
		if (eventEncounterStateChange == null || eventEncounterStateChange.EventArgs == null || eventEncounterStateChange.EventArgs.Encounter == null)
		{
			return false;
		}

		switch (eventEncounterStateChange.EventArgs.EncounterState)
		{
		case EncounterState.Setup:
			base.GuiNotificationPanelType = typeof(NotificationPanelEncounterSetup);
			break;
		case EncounterState.BattleHasEnded:
			base.GuiNotificationPanelType = typeof(NotificationPanelEncounterEnded);
			break;
		default:
			return false;
		}

		if (!base.LoadEvent(notification))
		{
			return false;
		}

		this.Encounter = eventEncounterStateChange.EventArgs.Encounter;
		this.EncounterState = eventEncounterStateChange.EventArgs.EncounterState;
		this.RefreshGuiGarrisons();
		this.Encounter.ContenderCollectionChange += this.Encounter_ContenderCollectionChange;
		this.Encounter.EncounterStateChange += this.Encounter_EncounterStateChange;
		return true;
	}

	public override void ReleaseEvent()
	{
		base.ReleaseEvent();
		if (this.Encounter != null)
		{
			this.Encounter.ContenderCollectionChange -= this.Encounter_ContenderCollectionChange;
			this.Encounter.EncounterStateChange -= this.Encounter_EncounterStateChange;
			this.Encounter = null;
		}

		this.AlliedGuiGarrisons.Clear();
		this.EnemyGuiGarrisons.Clear();
	}

	private Empire GetEventEmpire()
	{
		GameEvent gameEvent = base.RaisedEvent as GameEvent;
		return (gameEvent != null) ? (gameEvent.Empire as Empire) : null;
	}

	/// <summary>
	/// The lists are refilled in place, so the panels that show them see the change.
	/// </summary>
	private void RefreshGuiGarrisons()
	{
		this.AlliedGuiGarrisons.Clear();
		this.EnemyGuiGarrisons.Clear();
		Empire empire = this.GetEventEmpire();
		if (this.Encounter == null || empire == null)
		{
			return;
		}

		foreach (Contender contender in this.Encounter.GetOwnContenderFromEmpire(empire))
		{
			this.AlliedGuiGarrisons.Add(new GuiGarrison(contender));
		}

		foreach (Contender contender in this.Encounter.GetAlliedContendersFromEmpire(empire))
		{
			if (contender.Empire != empire)
			{
				this.AlliedGuiGarrisons.Add(new GuiGarrison(contender));
			}
		}

		foreach (Contender contender in this.Encounter.GetEnemiesContenderFromEmpire(empire))
		{
			this.EnemyGuiGarrisons.Add(new GuiGarrison(contender));
		}
	}

	private void Encounter_ContenderCollectionChange(object sender, ContenderCollectionChangeEventArgs e)
	{
		this.RefreshGuiGarrisons();
	}

	private void Encounter_EncounterStateChange(object sender, EncounterStateChangeEventArgs e)
	{
		if (this.EncounterState == EncounterState.Setup && e.EncounterState != EncounterState.Setup)
		{
			base.GuiNotificationService.DestroyNotification(this);
		}
	}
}
