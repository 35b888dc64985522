/*
 * Runs one quest's behaviour tree on behalf of its initiating empire, and keeps the quest's
 * variables plus two instruction queues that feed a quest management service. The constructor
 * creates a register variable for each quest step, resolves progression-range bounds from those
 * variables and pushes progression updates. Execute runs the tree root behind a reentrancy lock
 * and replays parameters that arrived while it was locked. Push puts each instruction in
 * PendingInstructions, or in DelayedInstructions when a non-single session's game server cannot
 * take it yet; server state changes and region renames later flush instructions to the quest
 * management service. ReadXml and WriteXml persist the state, initiator, variables, region
 * localization keys and delayed instructions in a versioned XML layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;

public class QuestBehaviour : BehaviourTree, Cyrotor.Xml.Serialization.IXmlSerializable
{
	/// <summary>
	/// Builds empty collections and leaves Quest and Initiator unset, so they must be assigned
	/// before UpdateProgressionVariables or GetStepNumberByName run, because both dereference
	/// Quest.
	/// </summary>
	public QuestBehaviour()
	{
		this.QuestVariables = new List<QuestVariable>();
		this.PendingInstructions = new Queue<QuestInstruction>();
		this.DelayedInstructions = new Queue<QuestInstruction>();
		this.parametersReceivedWhileLocked = new Queue<object[]>();
		this.State = State.Idle;
		this.RegionLocalizationVariables = new Dictionary<Region, List<string>>();
		this.gameServer = null;
		this.questManagementService = null;
		this.isLocked = false;
	}

	/// <summary>
	/// The variables, pending instructions and region map are copied into new collections, so later
	/// changes to the passed arrays do not reach this behaviour; the dictionary copy is shallow, so
	/// its string lists are still shared with the caller.
	/// </summary>
	public QuestBehaviour(Quest quest, Empire initiator, QuestVariable[] questVariables, QuestInstruction[] pendingInstructions, Dictionary<Region, List<string>> regionQuestLocalizationVariableDefinitionLocalizationKey) : base(quest.QuestDefinition.Root, true)
	{
		if (quest == null)
		{
			throw new ArgumentNullException("quest");
		}
		this.Quest = quest;
		if (initiator == null)
		{
			throw new ArgumentNullException("initiator");
		}
		this.Initiator = initiator;
		if (questVariables == null)
		{
			throw new ArgumentNullException("questVariables");
		}
		this.QuestVariables = new List<QuestVariable>(questVariables);
		this.PendingInstructions = new Queue<QuestInstruction>(pendingInstructions);
		this.DelayedInstructions = new Queue<QuestInstruction>();
		this.RegionLocalizationVariables = new Dictionary<Region, List<string>>(regionQuestLocalizationVariableDefinitionLocalizationKey);
		this.parametersReceivedWhileLocked = new Queue<object[]>();
		this.gameServer = null;
		this.questManagementService = null;
		this.isLocked = false;
		if (this.Quest.QuestDefinition.Steps != null)
		{
			for (int i = 0; i < this.Quest.QuestDefinition.Steps.Length; i++)
			{
				// Stays 0 when the quest has no progression range registered under this step's
				// name.
				int value = 0;
				QuestStep questStep = this.Quest.QuestDefinition.Steps[i];
				QuestStepProgressionRange stepProgressionRangeByName = this.Quest.GetStepProgressionRangeByName(questStep.Name);
				if (stepProgressionRangeByName != null)
				{
					value = stepProgressionRangeByName.StartValue;
				}
				StaticString name = this.Quest.QuestDefinition.Steps[i].Name;
				// Each step gets a register variable named after the step and seeded with its
				// start value; for example, a step whose range starts at 3 yields a variable
				// holding 3.
				QuestVariable stepVariable = new QuestVariable(name, new QuestRegisterVariable(value));
				this.QuestVariables.Add(stepVariable);
				if (quest.QuestDefinition.GlobalWinner == GlobalQuestWinner.Participants)
				{
					// When participants are the global winners, each step also gets a suffixed
					// personal copy with the same start value.
					QuestVariable personalStepVariable = new QuestVariable(name + Quest.PersonnalProgressStepSuffix, new QuestRegisterVariable(value));
					this.QuestVariables.Add(personalStepVariable);
				}
			}
		}
		// Must run after the step variables are added, because range bounds are looked up by
		// variable name in QuestVariables; it also pushes one instruction per ranged step, which
		// may query the session through Push.
		this.UpdateProgressionVariables();
		this.State = State.Idle;
		foreach (Region region in this.RegionLocalizationVariables.Keys)
		{
			// Subscribing makes renames of these regions push localization updates; OnUnregister
			// removes the subscription.
			region.UserDefinedNameChange += this.Region_UserDefinedNameChange;
		}
	}

	/// <summary>
	/// When null, the tree root is written as an empty Root element and skipped on read, so the
	/// same setting must hold when reading and when writing.
	/// </summary>
	public static System.Xml.Serialization.XmlSerializer XmlSerializer { get; set; }

	/// <summary>
	/// Reads elements in the order WriteXml writes them; the QuestGUID attribute is written but not
	/// read here, and interpreted variables are appended after the register variables.
	/// </summary>
	public virtual void ReadXml(XmlReader reader)
	{
		int version = reader.ReadVersionAttribute();
		IGameService gameService = Services.GetService<IGameService>();
		Diagnostics.Assert(gameService != null);
		Diagnostics.Assert(gameService.Game != null);
		Diagnostics.Assert(gameService.Game.Services != null);
		Game game = gameService.Game as Game;
		IWorldPositionningService worldPositionningService = game.Services.GetService<IWorldPositionningService>();
		Diagnostics.Assert(worldPositionningService != null);
		string stateName = reader.GetAttribute("State");
		// Enum.Parse throws when the State attribute is missing or names no member of State.
		this.State = (State)Enum.Parse(typeof(State), stateName);
		int initiatorIndex = reader.GetAttribute<int>("InitiatorIndex");
		// The initiator is resolved by position in the game's empire list, so empire indices must
		// match those at save time.
		this.Initiator = game.Empires[initiatorIndex];
		reader.ReadStartElement();
		if (QuestBehaviour.XmlSerializer != null)
		{
			base.Root = (BehaviourTreeNode)QuestBehaviour.XmlSerializer.Deserialize(reader.Reader);
		}
		else
		{
			reader.Skip("Root");
		}
		int variableCount = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("QuestVariables");
		// Discards any variables set up by a constructor, so the saved register values replace the
		// step variables.
		this.QuestVariables.Clear();
		for (int i = 0; i < variableCount; i++)
		{
			string variableName = reader.GetAttribute("Name");
			// The Name attribute must be read before ReadElementString consumes the element.
			int value = reader.ReadElementString<int>("QuestVariable");
			this.QuestVariables.Add(new QuestVariable(variableName, new QuestRegisterVariable(value)));
		}
		reader.ReadEndElement("QuestVariables");
		// This section is optional; when it is absent, only register variables are restored.
		if (reader.IsStartElement("InterpretedQuestVariables"))
		{
			variableCount = reader.GetAttribute<int>("Count");
			reader.ReadStartElement("InterpretedQuestVariables");
			for (int j = 0; j < variableCount; j++)
			{
				string variableName = reader.GetAttribute("Name");
				float variableValue = reader.ReadElementString<float>("QuestVariable");
				this.QuestVariables.Add(new QuestVariable(variableName, variableValue));
			}
			reader.ReadEndElement("InterpretedQuestVariables");
		}
		if (version >= 2)
		{
			int regionCount = reader.GetAttribute<int>("Count");
			reader.ReadStartElement("RegionLocalizationVariables");
			if (regionCount > 0)
			{
				for (int k = 0; k < regionCount; k++)
				{
					int regionIndex = reader.GetAttribute<int>("RegionIndex");
					reader.ReadStartElement("Region");
					Region region = worldPositionningService.GetRegion(regionIndex);
					// Dictionary.Add throws if the same region index appears twice in the saved
					// data.
					this.RegionLocalizationVariables.Add(region, new List<string>());
					int keyCount = reader.GetAttribute<int>("Count");
					reader.ReadStartElement("LocalizationKeys");
					if (keyCount > 0)
					{
						for (int l = 0; l < keyCount; l++)
						{
							string localizationKey = reader.GetAttribute("Value");
							reader.ReadStartElement("LocalizationKey");
							this.RegionLocalizationVariables[region].Add(localizationKey);
						}
						reader.ReadEndElement("LocalizationKeys");
					}
					reader.ReadEndElement("Region");
				}
				reader.ReadEndElement("RegionLocalizationVariables");
			}
			foreach (Region region in this.RegionLocalizationVariables.Keys)
			{
				region.UserDefinedNameChange += this.Region_UserDefinedNameChange;
			}
			// Saved delayed instructions are collected first and then pushed, so each is routed
			// again by Push, and it may land in PendingInstructions if no game server is bound or
			// the server can take it.
			if (reader.IsStartElement("DelayedInstructions"))
			{
				List<QuestInstruction> list = new List<QuestInstruction>();
				reader.ReadStartElement();
				int instructionCount = reader.GetAttribute<int>("Count");
				reader.ReadStartElement("UpdateSteps");
				for (int m = 0; m < instructionCount; m++)
				{
					QuestInstruction_UpdateStep questInstruction_UpdateStep = new QuestInstruction_UpdateStep();
					questInstruction_UpdateStep.ReadXml(reader);
					list.Add(questInstruction_UpdateStep);
				}
				reader.ReadEndElement("UpdateSteps");
				instructionCount = reader.GetAttribute<int>("Count");
				reader.ReadStartElement("UpdateQuests");
				for (int n = 0; n < instructionCount; n++)
				{
					QuestInstruction_UpdateQuest questInstruction_UpdateQuest = new QuestInstruction_UpdateQuest();
					questInstruction_UpdateQuest.ReadXml(reader);
					list.Add(questInstruction_UpdateQuest);
				}
				reader.ReadEndElement("UpdateQuests");
				reader.ReadEndElement();
				// All step updates are pushed before all quest updates, whatever their order was
				// when saved.
				using (List<QuestInstruction>.Enumerator enumerator = list.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						QuestInstruction questInstruction = enumerator.Current;
						this.Push(questInstruction);
					}
				}
			}
		}
	}

	public virtual void WriteXml(XmlWriter writer)
	{
		// The version written is 2, so the version-2 block below is always written.
		int version = writer.WriteVersionAttribute(2);
		writer.WriteAttributeString<ulong>("QuestGUID", (ulong)this.Quest.GUID);
		writer.WriteAttributeString<State>("State", this.State);
		writer.WriteAttributeString<int>("InitiatorIndex", this.Initiator.Index);
		if (QuestBehaviour.XmlSerializer != null)
		{
			QuestBehaviour.XmlSerializer.Serialize(writer.Writer, base.Root);
		}
		else
		{
			writer.WriteStartElement("Root");
			writer.WriteEndElement();
		}
		writer.WriteStartElement("QuestVariables");
		if (this.QuestVariables != null)
		{
			// Only variables holding a QuestRegisterVariable are saved here, as integers; any
			// other variable survives a save only through the interpreted section below.
			QuestVariable[] registerVariables = (from iterator in this.QuestVariables
			where iterator.Object != null && iterator.Object is QuestRegisterVariable
			select iterator).ToArray<QuestVariable>();
			writer.WriteAttributeString<int>("Count", registerVariables.Length);
			for (int i = 0; i < registerVariables.Length; i++)
			{
				writer.WriteStartElement("QuestVariable");
				QuestRegisterVariable questRegisterVariable = (QuestRegisterVariable)registerVariables[i].Object;
				writer.WriteAttributeString("Name", registerVariables[i].Name);
				writer.WriteString<int>(questRegisterVariable.Value);
				writer.WriteEndElement();
			}
		}
		else
		{
			writer.WriteAttributeString<int>("Count", 0);
		}
		writer.WriteEndElement();
		writer.WriteStartElement("InterpretedQuestVariables");
		if (this.QuestVariables != null && this.Quest != null && this.Quest.QuestDefinition != null)
		{
			List<QuestVariable> list = new List<QuestVariable>();
			foreach (QuestVariableDefinition varDefinition in from var in this.Quest.QuestDefinition.Variables
			where var is QuestInterpretedVariableDefinition
			select var)
			{
				// Takes the first variable whose name matches the interpreted definition.
				QuestVariable questVariable = (from @var in this.QuestVariables
				where @var.Name == varDefinition.VarName
				select @var).FirstOrDefault<QuestVariable>();
				if (questVariable != null)
				{
					// Only a boxed float is written; any other type is logged and left out, so the
					// written Count matches the entries that follow.
					if (questVariable.Object is float)
					{
						list.Add(questVariable);
					}
					else
					{
						Diagnostics.LogError("InterpretedQuestVariable '{0}' cannot be serialized as it is not a float", new object[]
						{
							questVariable.Name
						});
					}
				}
			}
			writer.WriteAttributeString<int>("Count", list.Count);
			for (int j = 0; j < list.Count; j++)
			{
				writer.WriteStartElement("QuestVariable");
				writer.WriteAttributeString("Name", list[j].Name);
				writer.WriteString<float>((float)Convert.ChangeType(list[j].Object, typeof(float)));
				writer.WriteEndElement();
			}
		}
		else
		{
			writer.WriteAttributeString<int>("Count", 0);
		}
		writer.WriteEndElement();
		if (version >= 2)
		{
			writer.WriteStartElement("RegionLocalizationVariables");
			// One Region element per map entry, each with its own LocalizationKeys list and Count.
			writer.WriteAttributeString<int>("Count", this.RegionLocalizationVariables.Keys.Count);
			foreach (KeyValuePair<Region, List<string>> keyValuePair in this.RegionLocalizationVariables)
			{
				writer.WriteStartElement("Region");
				writer.WriteAttributeString<int>("RegionIndex", keyValuePair.Key.Index);
				writer.WriteStartElement("LocalizationKeys");
				writer.WriteAttributeString<int>("Count", keyValuePair.Value.Count);
				for (int k = 0; k < keyValuePair.Value.Count; k++)
				{
					writer.WriteStartElement("LocalizationKey");
					writer.WriteAttributeString("Value", keyValuePair.Value[k]);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}
		// Only delayed UpdateStep and UpdateQuest instructions are saved, in two separate groups;
		// PendingInstructions and delayed instructions of other types are not written.
		writer.WriteStartElement("DelayedInstructions");
		writer.WriteStartElement("UpdateSteps");
		QuestInstruction_UpdateStep[] updateStepInstructions = (from instruction in from instruction in this.DelayedInstructions
			where instruction is QuestInstruction_UpdateStep
			select instruction select instruction as QuestInstruction_UpdateStep).ToArray<QuestInstruction_UpdateStep>();
		writer.WriteAttributeString<int>("Count", updateStepInstructions.Length);
		foreach (QuestInstruction_UpdateStep questInstruction_UpdateStep in updateStepInstructions)
		{
			questInstruction_UpdateStep.WriteXml(writer);
		}
		writer.WriteEndElement();
		writer.WriteStartElement("UpdateQuests");
		QuestInstruction_UpdateQuest[] updateQuestInstructions = (from instruction in from instruction in this.DelayedInstructions
			where instruction is QuestInstruction_UpdateQuest
			select instruction select instruction as QuestInstruction_UpdateQuest).ToArray<QuestInstruction_UpdateQuest>();
		writer.WriteAttributeString<int>("Count", updateQuestInstructions.Length);
		foreach (QuestInstruction_UpdateQuest questInstruction_UpdateQuest in updateQuestInstructions)
		{
			questInstruction_UpdateQuest.WriteXml(writer);
		}
		writer.WriteEndElement();
		writer.WriteEndElement();
	}

	public Empire Initiator { get; private set; }

	public Queue<QuestInstruction> PendingInstructions { get; set; }

	public Queue<QuestInstruction> DelayedInstructions { get; private set; }

	public Quest Quest { get; internal set; }

	public List<QuestVariable> QuestVariables { get; internal set; }

	public State State { get; private set; }

	public Dictionary<Region, List<string>> RegionLocalizationVariables { get; private set; }

	/// <summary>
	/// A reentrant call while the tree is running only stores its parameters and returns Idle;
	/// those parameters are replayed after the current root execution finishes.
	/// </summary>
	public override Cyrotor.Unity.AI.BehaviourTree.State Execute(params object[] parameters)
	{
		if (this.isLocked)
		{
			this.parametersReceivedWhileLocked.Enqueue(parameters);
			return Cyrotor.Unity.AI.BehaviourTree.State.Idle;
		}
		this.isLocked = true;
		// Cleared first so that the queue holds only instructions pushed during this run.
		this.PendingInstructions.Clear();
		// A quest whose state has left Idle, for example after OnForceCompletion sets Succeed,
		// returns that state without running the tree.
		if (this.State == Cyrotor.Unity.AI.BehaviourTree.State.Idle)
		{
			Diagnostics.Assert(base.Root != null);
			this.State = base.Root.Execute(this, parameters);
			int executionCount = 0;
			// Replay continues only while the tree stays Idle; any parameters left when the state
			// changes stay queued.
			while (this.State == Cyrotor.Unity.AI.BehaviourTree.State.Idle && this.parametersReceivedWhileLocked.Count > 0)
			{
				object[] queuedParameters = this.parametersReceivedWhileLocked.Dequeue();
				this.State = base.Root.Execute(this, queuedParameters);
				executionCount++;
				// The check follows the increment, so the loop breaks on the sixth replay, which
				// allows at most seven root executions per call; remaining queued parameters are
				// then dropped.
				if (executionCount > 5)
				{
					Diagnostics.LogWarning("Abort QuestBehaviour execution after {0} consecutive executions (quest = '{1}').", new object[]
					{
						executionCount,
						this.Quest.QuestDefinition.XmlSerializableName
					});
					this.parametersReceivedWhileLocked.Clear();
					break;
				}
			}
		}
		this.isLocked = false;
		return this.State;
	}

	/// <summary>
	/// Returns the first variable with that name, or null when none matches.
	/// </summary>
	public QuestVariable GetQuestVariableByName(StaticString varName)
	{
		return this.QuestVariables.FirstOrDefault((QuestVariable match) => (StaticString)match.Name == varName);
	}

	/// <summary>
	/// Tries, in order: the value itself as T, the first element of an IEnumerable&lt;T&gt;, then
	/// the first element of an IEnumerable&lt;object&gt; cast to T. For example, a variable holding
	/// a list of regions read with T = Region yields the first region. An empty sequence falls
	/// through to false.
	/// </summary>
	public bool TryGetQuestVariableValueByName<T>(StaticString varName, out T varValue)
	{
		QuestVariable questVariableByName = this.GetQuestVariableByName(varName);
		if (questVariableByName != null)
		{
			if (questVariableByName.Object is T)
			{
				varValue = (T)questVariableByName.Object;
				return true;
			}
			if (questVariableByName.Object is IEnumerable<T>)
			{
				IEnumerable<T> enumerable = questVariableByName.Object as IEnumerable<T>;
				if (enumerable != null)
				{
					IEnumerator<T> enumerator = enumerable.GetEnumerator();
					if (enumerator.MoveNext())
					{
						varValue = enumerator.Current;
						return true;
					}
				}
			}
			if (questVariableByName.Object is IEnumerable<object>)
			{
				IEnumerable<object> source = questVariableByName.Object as IEnumerable<object>;
				try
				{
					// Cast is lazy, so a mismatched element throws InvalidCastException only at
					// MoveNext, which is inside the try and ends in false.
					IEnumerable<T> castSequence = source.Cast<T>();
					if (castSequence != null)
					{
						IEnumerator<T> castEnumerator = castSequence.GetEnumerator();
						if (castEnumerator.MoveNext())
						{
							varValue = castEnumerator.Current;
							return true;
						}
					}
				}
				catch
				{
					varValue = default(T);
					return false;
				}
			}
		}
		varValue = default(T);
		return false;
	}

	/// <summary>
	/// Detaches the game server handler and clears the collections; region rename handlers are
	/// removed separately by OnUnregister.
	/// </summary>
	public override void Release()
	{
		base.Release();
		if (this.gameServer != null)
		{
			this.gameServer.StateChange -= this.GameInterface_StateChange;
			this.gameServer = null;
		}
		this.Initiator = null;
		this.Quest = null;
		this.QuestVariables.Clear();
		this.PendingInstructions.Clear();
		this.RegionLocalizationVariables.Clear();
	}

	/// <summary>
	/// Unlike the single-value overload, this returns the whole sequence; an IEnumerable&lt;T&gt;
	/// is returned even when empty, while the cast path requires at least one element.
	/// </summary>
	public bool TryGetQuestVariableValueByName<T>(StaticString varName, out IEnumerable<T> varValue)
	{
		QuestVariable questVariableByName = this.GetQuestVariableByName(varName);
		if (questVariableByName == null)
		{
			varValue = null;
			return false;
		}
		if (questVariableByName.Object is IEnumerable<T>)
		{
			IEnumerable<T> enumerable = questVariableByName.Object as IEnumerable<T>;
			if (enumerable != null)
			{
				varValue = enumerable;
				return true;
			}
		}
		if (questVariableByName.Object is IEnumerable<object>)
		{
			IEnumerable<object> source = questVariableByName.Object as IEnumerable<object>;
			try
			{
				IEnumerable<T> castSequence = source.Cast<T>();
				// Count enumerates the whole sequence, so any element that cannot be cast throws
				// here and is caught; the returned sequence is still lazy and is cast again each
				// time the caller enumerates it.
				if (castSequence != null && castSequence.Count<T>() > 0)
				{
					varValue = castSequence;
					return true;
				}
			}
			catch
			{
				varValue = null;
				return false;
			}
		}
		varValue = null;
		return false;
	}

	/// <summary>
	/// Returns the index of the first step with that name, or -1 for a null or empty name or an
	/// unknown step.
	/// </summary>
	public int GetStepNumberByName(StaticString stepName)
	{
		if (StaticString.IsNullOrEmpty(stepName))
		{
			return -1;
		}
		for (int i = 0; i < this.Quest.QuestDefinition.Steps.Length; i++)
		{
			if (stepName == this.Quest.QuestDefinition.Steps[i].Name)
			{
				return i;
			}
		}
		return -1;
	}

	public void Push(QuestInstruction questInstruction)
	{
		if (questInstruction == null)
		{
			throw new ArgumentNullException("questInstruction");
		}
		// The game server is bound lazily on the first push; in single mode, or without a server,
		// it stays null and this lookup repeats on every push.
		if (this.gameServer == null)
		{
			Cyrotor.Unity.Session.ISessionService sessionService = Services.GetService<Cyrotor.Unity.Session.ISessionService>();
			Session session = sessionService.Session as Session;
			if (session == null)
			{
				Diagnostics.LogError("Unable to retrieve the session.");
				// Without a session, the instruction is dropped after logging.
				return;
			}
			if (session.GameServer != null && session.SessionMode != SessionMode.Single)
			{
				this.gameServer = (session.GameServer as GameServer);
				this.gameServer.StateChange += this.GameInterface_StateChange;
			}
		}
		if (this.gameServer != null )
		{
			// Once any instruction is delayed, every later one is delayed too, so instructions
			// reach PendingInstructions in push order.
			if (!questInstruction.CanPushInstruction(this.gameServer) || this.DelayedInstructions.Count > 0)
			{
				this.DelayedInstructions.Enqueue(questInstruction);
				return;
			}
		}
		this.PendingInstructions.Enqueue(questInstruction);
	}

	/// <summary>
	/// Writes start and end values into each step's ProgressionRange from named quest variables,
	/// then pushes one UpdateProgressionRange instruction for each ranged step, even when a lookup
	/// fails.
	/// </summary>
	public void UpdateProgressionVariables()
	{
		if (this.Quest.QuestDefinition.Steps != null)
		{
			for (int i = 0; i < this.Quest.QuestDefinition.Steps.Length; i++)
			{
				QuestStep step = this.Quest.QuestDefinition.Steps[i];
				if (step.ProgressionRange != null)
				{
					if (!string.IsNullOrEmpty(step.ProgressionRange.StartValueVarName))
					{
						QuestVariable startValueVariable = this.QuestVariables.FirstOrDefault((QuestVariable variable) => variable.Name == step.ProgressionRange.StartValueVarName);
						if (startValueVariable != null)
						{
							// Convert.ChangeType needs an IConvertible value; the float is
							// floored, so 7.9 gives 7 and -0.5 gives -1.
							step.ProgressionRange.StartValue = Mathf.FloorToInt((float)Convert.ChangeType(startValueVariable.Object, typeof(float)));
						}
						else
						{
							Diagnostics.LogError("[Quest] ProgressionRange.StartValueVarName {0} was not found in quest variables {1}", new object[]
							{
								step.ProgressionRange.StartValueVarName,
								this.Quest.Name
							});
						}
					}
					if (!string.IsNullOrEmpty(step.ProgressionRange.EndValueVarName))
					{
						QuestVariable endValueVariable = this.QuestVariables.FirstOrDefault((QuestVariable variable) => variable.Name == step.ProgressionRange.EndValueVarName);
						if (endValueVariable != null)
						{
							step.ProgressionRange.EndValue = Mathf.FloorToInt((float)Convert.ChangeType(endValueVariable.Object, typeof(float)));
						}
						else
						{
							Diagnostics.LogError("[Quest] ProgressionRange.EndValueVarName {0} was not found in quest variables {1}", new object[]
							{
								step.ProgressionRange.EndValueVarName,
								this.Quest.Name
							});
						}
					}
					this.Push(new QuestInstruction_UpdateProgressionRange(i, step.ProgressionRange));
				}
			}
		}
	}

	/// <summary>
	/// Builds one "name = value" line per variable, in list order.
	/// </summary>
	public string ToStringVariables()
	{
		string text = string.Empty;
		for (int i = 0; i < this.QuestVariables.Count; i++)
		{
			text = string.Concat(new object[]
			{
				text,
				this.QuestVariables[i].Name,
				" = ",
				this.QuestVariables[i].Object,
				"\n"
			});
		}
		return text;
	}

	/// <summary>
	/// Moving State out of Idle makes later Execute calls skip the tree.
	/// </summary>
	public void OnForceCompletion()
	{
		this.State = State.Succeed;
	}

	public void OnUnregister()
	{
		foreach (Region region in this.RegionLocalizationVariables.Keys)
		{
			region.UserDefinedNameChange -= this.Region_UserDefinedNameChange;
		}
	}

	/// <summary>
	/// Pushes one localization update per key registered for the renamed region, carrying the new
	/// user-defined name, then sends everything pending, including instructions pushed earlier, and
	/// clears the queue.
	/// </summary>
	private void Region_UserDefinedNameChange(object sender, EventArgs e)
	{
		if (sender is Region)
		{
			Region region = sender as Region;
			// The indexer throws KeyNotFoundException if the sender region has no entry in the
			// map.
			for (int i = 0; i < this.RegionLocalizationVariables[region].Count; i++)
			{
				string varName = this.RegionLocalizationVariables[region][i];
				QuestInstruction_UpdateLocalizationVariable instruction = new QuestInstruction_UpdateLocalizationVariable(varName, region.UserDefinedName);
				this.Push(instruction);
			}
		}
		if (this.questManagementService == null && !this.TryRetrieveQuestManagementService())
		{
			return;
		}
		this.questManagementService.SendPendingInstructions(this);
		this.PendingInstructions.Clear();
	}

	/// <summary>
	/// Moves instructions from the front of DelayedInstructions only while the server accepts them;
	/// the first refusal stops the loop, so later instructions keep their order behind it.
	/// </summary>
	private void GameInterface_StateChange(object sender, FiniteStateChangeEventArgs e)
	{
		if (this.questManagementService == null && !this.TryRetrieveQuestManagementService())
		{
			return;
		}
		if (this.DelayedInstructions.Count > 0)
		{
			while (this.DelayedInstructions.Count > 0)
			{
				QuestInstruction questInstruction = this.DelayedInstructions.Peek();
				if (!questInstruction.CanPushInstruction(this.gameServer))
				{
					break;
				}
				this.PendingInstructions.Enqueue(questInstruction);
				this.DelayedInstructions.Dequeue();
			}
			if (this.PendingInstructions.Count > 0)
			{
				this.questManagementService.SendPendingInstructions(this);
				this.PendingInstructions.Clear();
			}
		}
	}

	/// <summary>
	/// Caches the quest management service in its field, so later handlers skip this lookup; the
	/// entity repository is only checked for presence.
	/// </summary>
	private bool TryRetrieveQuestManagementService()
	{
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService == null)
		{
			Diagnostics.LogError("Unable to retrieve the game service.");
			return false;
		}
		Game game = gameService.Game as Game;
		if (game == null)
		{
			Diagnostics.LogError("Game is invalid.");
			return false;
		}
		IGameEntityRepositoryService entityRepositoryService = game.Services.GetService<IGameEntityRepositoryService>();
		if (entityRepositoryService == null)
		{
			Diagnostics.LogError("Unable to retrieve the game entity repository service.");
			return false;
		}
		this.questManagementService = game.Services.GetService<IQuestManagementService>();
		if (this.questManagementService == null)
		{
			Diagnostics.LogError("Unable to retrieve the quest management service.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// Set by Push only in non-single sessions; its StateChange event drives the flushing of
	/// delayed instructions.
	/// </summary>
	protected GameServer gameServer;

	protected IQuestManagementService questManagementService;

	/// <summary>
	/// True only while Execute is running the tree; reentrant calls check it to queue their
	/// parameters.
	/// </summary>
	private bool isLocked;

	/// <summary>
	/// Parameters from reentrant Execute calls, replayed in arrival order while the tree stays
	/// Idle.
	/// </summary>
	private Queue<object[]> parametersReceivedWhileLocked;
}
