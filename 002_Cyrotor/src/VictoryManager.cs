using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// The game's victory conditions (the VictoryCondition database), checked by the server when a turn
/// begins: each major empire still in the game that meets a condition that can end the game is
/// told to the listeners (VictoryConditionRaised) and written in the session's "Victory" lobby data
/// ("&amp;"-separated pairs of the condition's name and the empire's index), which the clients read
/// at the end of the game; after a first victory the game goes on, and no condition is checked
/// again. Each condition's progression is kept on the empires (VictoryConditionStatuses) and its
/// alerts are raised as the data gives them (EventVictoryConditionAlert).
/// </summary>
public class VictoryManager : GameAncillary, IXmlSerializable, IService, IVictoryManagementService
{
	private readonly List<KeyValuePair<VictoryCondition, global::Empire>> victoryConditionsRaisedThisTurn = new List<KeyValuePair<VictoryCondition, global::Empire>>();

	/// <summary>
	/// The alerts already raised: condition name, alert index and empire index.
	/// </summary>
	private readonly HashSet<string> alertsRaised = new HashSet<string>();

	private IEventService eventService;

	public event EventHandler<VictoryConditionRaisedEventArgs> VictoryConditionRaised;

	public bool HasAlreadyWon { get; set; }

	/// <summary>
	/// The conditions of the database that the session's lobby does not turn off (the lobby data
	/// under a condition's name, true by default).
	/// </summary>
	public IEnumerable<VictoryCondition> VictoryConditionsEnabledThisGame
	{
		get
		{
			IDatabase<VictoryCondition> database = Databases.GetDatabase<VictoryCondition>(false);
			if (database == null)
			{
				return new VictoryCondition[0];
			}

			ISessionService sessionService = Services.GetService<ISessionService>();
			Cyrotor.Unity.Session.Session session = (sessionService != null) ? sessionService.Session : null;
			return database.GetValues().Where((VictoryCondition match) => session == null || session.GetLobbyData<bool>(match.Name, true)).ToArray();
		}
	}

	/// <summary>
	/// The enabled conditions that end the game with a winner (the Victory category): those the
	/// turn's checks run.
	/// </summary>
	public IEnumerable<VictoryCondition> VictoryConditionsFilteredThisGame
	{
		get
		{
			return this.VictoryConditionsEnabledThisGame.Where((VictoryCondition match) => match.Category == VictoryCondition.ReadOnlyVictory).ToArray();
		}
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<IVictoryManagementService>(this);
		this.eventService = Services.GetService<IEventService>();
	}

	/// <summary>
	/// Each major empire still in the game is checked against each filtered condition; the ones
	/// met (and not raised already this turn) are raised and added to the session's "Victory"
	/// lobby data. Nothing is checked once an empire has won.
	/// </summary>
	public void CheckForVictoryConditions(int turn)
	{
		if (this.HasAlreadyWon || base.Game == null || base.Game.Empires == null)
		{
			return;
		}

		VictoryCondition[] victoryConditions = this.VictoryConditionsFilteredThisGame.ToArray();
		List<KeyValuePair<VictoryCondition, global::Empire>> raised = new List<KeyValuePair<VictoryCondition, global::Empire>>();
		foreach (MajorEmpire majorEmpire in base.Game.Empires.OfType<MajorEmpire>())
		{
			if (majorEmpire.IsEliminated)
			{
				continue;
			}

			foreach (VictoryCondition victoryCondition in victoryConditions)
			{
				if (!this.victoryConditionsRaisedThisTurn.Any((KeyValuePair<VictoryCondition, global::Empire> match) => match.Key == victoryCondition && match.Value == majorEmpire) && victoryCondition.Evaluate(majorEmpire, base.Game, turn))
				{
					raised.Add(new KeyValuePair<VictoryCondition, global::Empire>(victoryCondition, majorEmpire));
				}
			}
		}

		if (raised.Count == 0)
		{
			return;
		}

		this.HasAlreadyWon = true;
		this.victoryConditionsRaisedThisTurn.AddRange(raised);
		ISessionService sessionService = Services.GetService<ISessionService>();
		if (sessionService != null && sessionService.Session != null && sessionService.Session.IsHosting)
		{
			string victory = sessionService.Session.GetLobbyData<string>(VictoryCondition.ReadOnlyVictory, null);
			List<string> entries = string.IsNullOrEmpty(victory) ? new List<string>() : victory.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries).ToList();
			entries.AddRange(raised.Select((KeyValuePair<VictoryCondition, global::Empire> pair) => string.Format("{0}{1}{2}", pair.Key.Name, Cyrotor.String.Separators[0], pair.Value.Index)));
			sessionService.Session.SetLobbyData(VictoryCondition.ReadOnlyVictory, string.Join("&", entries.ToArray()), true);
		}

		foreach (KeyValuePair<VictoryCondition, global::Empire> pair in raised)
		{
			Diagnostics.Log("[Victory] The empire #{0} meets the victory condition '{1}' (turn {2}).", pair.Value.Index, pair.Key.Name, turn);
			if (this.VictoryConditionRaised != null)
			{
				this.VictoryConditionRaised(this, new VictoryConditionRaisedEventArgs(pair.Key, pair.Value));
			}
		}
	}

	/// <summary>
	/// Each major empire's progression in each enabled condition is evaluated and kept on the
	/// empire; each alert of the condition whose expression holds is raised, once unless it
	/// repeats.
	/// </summary>
	public void CheckForAlerts(int turn)
	{
		if (base.Game == null || base.Game.Empires == null)
		{
			return;
		}

		VictoryCondition[] victoryConditions = this.VictoryConditionsEnabledThisGame.ToArray();
		foreach (MajorEmpire majorEmpire in base.Game.Empires.OfType<MajorEmpire>())
		{
			if (majorEmpire.IsEliminated)
			{
				continue;
			}

			foreach (VictoryCondition victoryCondition in victoryConditions)
			{
				MajorEmpire.VictoryConditionStatus status;
				InterpreterContext context = VictoryManager.CreateInterpreterContext(victoryCondition, majorEmpire, turn, out status);
				majorEmpire.VictoryConditionStatuses[victoryCondition.Name] = status;
				if (victoryCondition.Alerts == null)
				{
					continue;
				}

				for (int index = 0; index < victoryCondition.Alerts.Length; index++)
				{
					VictoryCondition.Alert alert = victoryCondition.Alerts[index];
					string key = string.Format("{0}#{1}#{2}", victoryCondition.Name, index, majorEmpire.Index);
					if (alert == null || (!alert.Repeat && this.alertsRaised.Contains(key)) || !alert.Evaluate(context))
					{
						continue;
					}

					this.alertsRaised.Add(key);
					if (this.eventService != null)
					{
						this.eventService.Notify(new EventVictoryConditionAlert(majorEmpire, victoryCondition, status, index));
					}
				}
			}
		}
	}

	public void DiscardAllVictoryConditionsRaisedThisTurn()
	{
		this.victoryConditionsRaisedThisTurn.Clear();
	}

	/// <summary>
	/// The context a condition's expressions are evaluated in, on the empire: the turn ("Turn"),
	/// then each variable of its progression under its name, in order (a variable may use the ones
	/// before it); status gets the variables' values.
	/// </summary>
	public static InterpreterContext CreateInterpreterContext(VictoryCondition victoryCondition, global::Empire empire, int turn, out MajorEmpire.VictoryConditionStatus status)
	{
		InterpreterContext context = new InterpreterContext(empire.SimulationObject);
		context.Register("Turn", (float)turn);
		VictoryCondition.Progress.Variable[] variables = (victoryCondition.Progression != null && victoryCondition.Progression.Vars != null) ? victoryCondition.Progression.Vars : new VictoryCondition.Progress.Variable[0];
		status = new MajorEmpire.VictoryConditionStatus(variables.Length);
		for (int index = 0; index < variables.Length; index++)
		{
			status.Variables[index] = variables[index].Evaluate(context);
			context.Register(variables[index].Name, status.Variables[index]);
		}

		return context;
	}

	public virtual void ReadXml(XmlReader reader)
	{
		this.HasAlreadyWon = reader.GetAttribute<bool>("HasAlreadyWon");
		reader.ReadVersionAttribute();
		reader.ReadStartElement();
		this.alertsRaised.Clear();
		int count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("AlertsRaised");
		for (int index = 0; index < count; index++)
		{
			this.alertsRaised.Add(reader.ReadElementString("Alert"));
		}

		reader.ReadEndElement("AlertsRaised");
	}

	public virtual void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString("AssemblyQualifiedName", base.GetType().AssemblyQualifiedName);
		writer.WriteAttributeString("HasAlreadyWon", this.HasAlreadyWon);
		writer.WriteVersionAttribute(1);
		writer.WriteStartElement("AlertsRaised");
		writer.WriteAttributeString("Count", this.alertsRaised.Count);
		foreach (string alert in this.alertsRaised)
		{
			writer.WriteElementString("Alert", alert);
		}

		writer.WriteEndElement();
	}

	protected override void Releasing()
	{
		this.victoryConditionsRaisedThisTurn.Clear();
		this.alertsRaised.Clear();
		this.eventService = null;
		base.Releasing();
	}
}
