/*
 * Tracks, for each pair of major empires, the attitude modifier values and diplomacy context that
 * one empire holds toward another, and turns them into attitude feedback messages that AI empires
 * send to human-controlled empires. Attitude and diplomacy changes come in through
 * RegisterAttitudeChange and RegisterDiplomacyAgentGroupChange and add up for the current turn.
 * RunAIThread opens each new turn by moving current modifier totals into last-turn values and
 * expiring old candidates. Tick then builds candidate feedbacks from definition triggers and rolls
 * each against a formula-driven probability before posting an order. Sent feedbacks are kept in a
 * history that limits repeats and is saved with the per-empire data through XML. Initialize must
 * run before any other call, since it builds the per-empire arrays, loads the definitions and
 * tokenizes the formula.
 */
using Cyrotor.Xml.Serialization;
using Cyrotor.Xml;
using System;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Simulation;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using UnityEngine;

/// <summary>
/// Holds one EmpireCommunicationData per major empire as target, each holding data from every major
/// empire as reference. These arrays are filled by position but read by empire Index, so major
/// empire indices must run from zero up to the major-empire count minus one.
/// </summary>
public class CommunicationAIHelper : AIHelper, ICommunicationAIHelper, ITickable
{
	#region Private class AttitudeModifierDataFromEmpire

	/// <summary>
	/// Per-turn modifier totals registered for one reference empire inside a target's data, with
	/// one ModifierData per modifier definition name.
	/// </summary>
	private class AttitudeModifierDataFromEmpire : IXmlSerializable
	{
		public List<ModifierData> ModifierDataArray = new List<ModifierData>();

		public AttitudeModifierDataFromEmpire(MajorEmpire referenceEmpire)
		{
			this.ReferenceEmpire = referenceEmpire;
		}

		public MajorEmpire ReferenceEmpire { get; private set; }

		/// <summary>
		/// Called once per new turn from RunAIThread. It keeps the previous turn's total in
		/// LastValue and restarts Value at zero, so Diff measures the change between the two turns.
		/// Entries are never removed, so a modifier that stops being registered reads as zero, with
		/// Diff equal to minus its last total. Example: Value 4 becomes LastValue 4 and Value 0.
		/// </summary>
		public void BeginTurn()
		{
			Diagnostics.Assert(this.ModifierDataArray != null);
			for (int i = 0; i < this.ModifierDataArray.Count; i++)
			{
				ModifierData modifierData = this.ModifierDataArray[i];
				modifierData.LastValue = modifierData.Value;
				modifierData.Value = 0f;
			}
		}

		/// <summary>
		/// Resolves the reference empire from its saved index in the game's empire list; the result
		/// is null if that entry isn't a MajorEmpire. It then reads the count and that many
		/// ModifierData elements, adding each one to the current list.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			IGameService gameService = Services.GetService<IGameService>();
			Game game = gameService.Game as Game;
			int referenceEmpireIndex = reader.GetAttribute<int>("ReferenceEmpire");
			this.ReferenceEmpire = game.Empires[referenceEmpireIndex] as MajorEmpire;
			reader.ReadStartElement();
			int modifierDataCount = reader.GetAttribute<int>("Count");
			Diagnostics.Assert(this.ModifierDataArray != null);
			reader.ReadStartElement("ModifierDataArray");
			for (int i = 0; i < modifierDataCount; i++)
			{
				ModifierData item = new ModifierData();
				reader.ReadElementSerializable("ModifierData", ref item);
				this.ModifierDataArray.Add(item);
			}
			reader.ReadEndElement("ModifierDataArray");
		}

		/// <summary>
		/// Adds every modifier of the attitude score to the entry with the same definition name,
		/// creating the entry at zero when it is absent, so several calls in one turn add up.
		/// CategoryValue is overwritten, not summed, with the score's total for that modifier's
		/// category. Example: calls with values 2 and 3 for one modifier in a turn leave Value at
		/// 5.
		/// </summary>
		public void RegisterAttitudeChange(AILayer_Attitude.Attitude attitudeScore)
		{
			foreach (DiplomaticRelationScoreModifier diplomaticRelationScoreModifier in attitudeScore.Score.GetModifiers(null))
			{
				Diagnostics.Assert(this.ModifierDataArray != null);
				ModifierData modifierData = this.ModifierDataArray.Find((ModifierData match) => match.Definition.Name == diplomaticRelationScoreModifier.Definition.Name);
				if (modifierData == null)
				{
					modifierData = new ModifierData(diplomaticRelationScoreModifier.Definition);
					this.ModifierDataArray.Add(modifierData);
				}
				modifierData.Value += diplomaticRelationScoreModifier.Value;
				modifierData.CategoryValue = attitudeScore.Score.GetScoreByCategory(diplomaticRelationScoreModifier.Definition.Category);
			}
		}

		/// <summary>
		/// Writes the reference empire index, then the list with its Count attribute first, which
		/// is the layout ReadXml expects. ReferenceEmpire must be set.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			Diagnostics.Assert(this.ReferenceEmpire != null);
			writer.WriteAttributeString<int>("ReferenceEmpire", this.ReferenceEmpire.Index);
			writer.WriteStartElement("ModifierDataArray");
			writer.WriteAttributeString<int>("Count", this.ModifierDataArray.Count);
			for (int i = 0; i < this.ModifierDataArray.Count; i++)
			{
				IXmlSerializable iXmlSerializable = this.ModifierDataArray[i];
				writer.WriteElementSerializable("ModifierData", ref iXmlSerializable);
			}
			writer.WriteEndElement();
		}
	}

	#endregion

	#region Private class EmpireCommunicationData

	/// <summary>
	/// All communication data for one target empire: one AttitudeModifierDataFromEmpire and one
	/// context dictionary per major empire acting as reference, both arrays indexed by the
	/// reference empire's Index.
	/// </summary>
	private class EmpireCommunicationData : IXmlSerializable
	{
		/// <summary>
		/// Slots are filled at majorEmpire.Index while the arrays are sized by the major-empire
		/// count, so each index must be below that count or the assignment throws.
		/// </summary>
		public EmpireCommunicationData(Empire targetEmpire, MajorEmpire[] majorEmpires)
		{
			this.TargetEmpire = targetEmpire;
			this.AttitudeModifierDataFromEmpire = new AttitudeModifierDataFromEmpire[majorEmpires.Length];
			this.ContextDataByEmpire = new Dictionary<StaticString, float>[majorEmpires.Length];
			for (int i = 0; i < majorEmpires.Length; i++)
			{
				MajorEmpire majorEmpire = majorEmpires[i];
				this.AttitudeModifierDataFromEmpire[majorEmpire.Index] = new AttitudeModifierDataFromEmpire(majorEmpire);
				this.ContextDataByEmpire[majorEmpire.Index] = new Dictionary<StaticString, float>();
			}
		}

		public AttitudeModifierDataFromEmpire[] AttitudeModifierDataFromEmpire { get; private set; }

		public Dictionary<StaticString, float>[] ContextDataByEmpire { get; private set; }

		public Empire TargetEmpire { get; private set; }

		/// <summary>
		/// Reads into the objects the constructor already built rather than creating new ones, so
		/// the saved count must match the current number of major empires, and entries are matched
		/// by position. Context data exists only from version 2; older saves leave the dictionaries
		/// as they were.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			int version = reader.ReadVersionAttribute();
			IGameService gameService = Services.GetService<IGameService>();
			Game game = gameService.Game as Game;
			int targetEmpireIndex = reader.GetAttribute<int>("TargetEmpireIndex");
			this.TargetEmpire = game.Empires[targetEmpireIndex];
			reader.ReadStartElement();
			int count = reader.GetAttribute<int>("Count");
			Diagnostics.Assert(this.AttitudeModifierDataFromEmpire != null && this.AttitudeModifierDataFromEmpire.Length == count);
			reader.ReadStartElement("AttitudeModifierDataFromEmpireArray");
			for (int i = 0; i < this.AttitudeModifierDataFromEmpire.Length; i++)
			{
				IXmlSerializable xmlSerializable = this.AttitudeModifierDataFromEmpire[i];
				reader.ReadElementSerializable("AttitudeModifierDataFromEmpire", ref xmlSerializable);
			}
			reader.ReadEndElement("AttitudeModifierDataFromEmpireArray");
			if (version >= 2)
			{
				count = reader.GetAttribute<int>("Count");
				Diagnostics.Assert(this.ContextDataByEmpire != null && this.ContextDataByEmpire.Length == count);
				reader.ReadStartElement("ContextDataByEmpireArray");
				for (int j = 0; j < this.ContextDataByEmpire.Length; j++)
				{
					Dictionary<StaticString, float> dictionary = this.ContextDataByEmpire[j];
					Diagnostics.Assert(dictionary != null);
					// Clearing first makes the saved pairs replace whatever the helper gathered
					// before loading.
					dictionary.Clear();
					count = reader.GetAttribute<int>("Count");
					reader.ReadStartElement("ContextData");
					for (int k = 0; k < count; k++)
					{
						// Key and Value are attributes of each KeyValuePair element, so they are
						// read before Skip moves past that element.
						StaticString staticString = (StaticString)reader.GetAttribute<string>("Key");
						float contextValue = reader.GetAttribute<float>("Value");
						Diagnostics.Assert(!StaticString.IsNullOrEmpty(staticString) && !dictionary.ContainsKey(staticString));
						dictionary.Add(staticString, contextValue);
						reader.Skip("KeyValuePair");
					}
					reader.ReadEndElement("ContextData");
				}
				reader.ReadEndElement("ContextDataByEmpireArray");
			}
		}

		/// <summary>
		/// Routes the score to the reference empire's slot; referenceEmpire.Index must be a valid
		/// major-empire index.
		/// </summary>
		public void RegisterAttitudeChange(MajorEmpire referenceEmpire, AILayer_Attitude.Attitude attitudeScore)
		{
			Diagnostics.Assert(this.AttitudeModifierDataFromEmpire != null);
			AttitudeModifierDataFromEmpire attitudeModifierDataFromEmpire = this.AttitudeModifierDataFromEmpire[referenceEmpire.Index];
			attitudeModifierDataFromEmpire.RegisterAttitudeChange(attitudeScore);
		}

		/// <summary>
		/// Stores the group's maximum criticity intensity under each of the five diplomacy term
		/// agent names. These become the context values that ContextValueRangeTriggers test in
		/// GenerateFeedback.
		/// </summary>
		public void RegisterDiplomacyAgentGroupChange(MajorEmpire referenceEmpire, AgentGroup diplomacyAgentGroup)
		{
			if (diplomacyAgentGroup == null)
			{
				throw new ArgumentNullException("diplomacyAgentGroup");
			}
			this.FillAgentCriticityInContext(referenceEmpire, diplomacyAgentGroup, AILayer_DiplomacyAmas.AgentNames.WarTermAgent);
			this.FillAgentCriticityInContext(referenceEmpire, diplomacyAgentGroup, AILayer_DiplomacyAmas.AgentNames.TruceTermAgent);
			this.FillAgentCriticityInContext(referenceEmpire, diplomacyAgentGroup, AILayer_DiplomacyAmas.AgentNames.ColdWarTermAgent);
			this.FillAgentCriticityInContext(referenceEmpire, diplomacyAgentGroup, AILayer_DiplomacyAmas.AgentNames.PeaceTermAgent);
			this.FillAgentCriticityInContext(referenceEmpire, diplomacyAgentGroup, AILayer_DiplomacyAmas.AgentNames.AllianceTermAgent);
		}

		/// <summary>
		/// Returns false when the key was never filled for this reference empire, for example
		/// before any diplomacy agent group change was registered or loaded.
		/// </summary>
		public bool TryGetContextValue(MajorEmpire referenceEmpire, StaticString contextKey, out float value)
		{
			Diagnostics.Assert(this.ContextDataByEmpire != null);
			return this.ContextDataByEmpire[referenceEmpire.Index].TryGetValue(contextKey, out value);
		}

		/// <summary>
		/// Always writes version 2, so the context block is always present in new saves. Each
		/// ContextData carries a ReferenceEmpire attribute, but ReadXml matches the blocks by
		/// position.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			Diagnostics.Assert(this.AttitudeModifierDataFromEmpire != null && this.TargetEmpire != null);
			int version = writer.WriteVersionAttribute(2);
			writer.WriteAttributeString<int>("TargetEmpireIndex", this.TargetEmpire.Index);
			writer.WriteStartElement("AttitudeModifierDataFromEmpireArray");
			writer.WriteAttributeString<int>("Count", this.AttitudeModifierDataFromEmpire.Length);
			for (int i = 0; i < this.AttitudeModifierDataFromEmpire.Length; i++)
			{
				IXmlSerializable iXmlSerializable = this.AttitudeModifierDataFromEmpire[i];
				writer.WriteElementSerializable("AttitudeModifierDataFromEmpire", ref iXmlSerializable);
			}
			writer.WriteEndElement();
			if (version >= 2)
			{
				Diagnostics.Assert(this.ContextDataByEmpire != null);
				writer.WriteStartElement("ContextDataByEmpireArray");
				writer.WriteAttributeString<int>("Count", this.ContextDataByEmpire.Length);
				for (int j = 0; j < this.ContextDataByEmpire.Length; j++)
				{
					writer.WriteStartElement("ContextData");
					Dictionary<StaticString, float> dictionary = this.ContextDataByEmpire[j];
					writer.WriteAttributeString<int>("Count", dictionary.Count);
					writer.WriteAttributeString<int>("ReferenceEmpire", j);
					foreach (KeyValuePair<StaticString, float> keyValuePair in dictionary)
					{
						writer.WriteStartElement("KeyValuePair");
						writer.WriteAttributeString<string>("Key", (string)keyValuePair.Key);
						writer.WriteAttributeString<float>("Value", keyValuePair.Value);
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Sets the context value for agentName to the group's current maximum criticity intensity,
		/// overwriting the value from earlier calls.
		/// </summary>
		private void FillAgentCriticityInContext(MajorEmpire referenceEmpire, AgentGroup diplomacyAgentGroup, StaticString agentName)
		{
			if (StaticString.IsNullOrEmpty(agentName))
			{
				throw new ArgumentNullException(agentName);
			}
			Dictionary<StaticString, float> dictionary = this.ContextDataByEmpire[referenceEmpire.Index];
			if (!dictionary.ContainsKey(agentName))
			{
				dictionary.Add(agentName, 0f);
			}
			dictionary[agentName] = diplomacyAgentGroup.GetAgentCriticityMaxIntensity(agentName);
		}
	}

	#endregion

	#region Private class Feedback

	/// <summary>
	/// One candidate or sent attitude feedback from ReferenceEmpire to TargetEmpire. Turn holds the
	/// turn it was generated and, once sent, the turn it was sent; RunAIThread counts TimeOut down.
	/// </summary>
	private class Feedback : IXmlSerializable
	{
		public Empire ReferenceEmpire;
		public Empire TargetEmpire;
		public int TimeOut;
		public int Turn;

		/// <summary>
		/// TimeOut starts at 0, so RunAIThread removes the feedback from the candidate list at the
		/// next new turn.
		/// </summary>
		public Feedback(AttitudeFeedbackDefinition definition, Empire targetEmpire, Empire referenceEmpire)
		{
			this.Definition = definition;
			this.TargetEmpire = targetEmpire;
			this.ReferenceEmpire = referenceEmpire;
			this.TimeOut = 0;
		}

		/// <summary>
		/// Used for deserialization; ReadXml fills the fields.
		/// </summary>
		public Feedback()
		{
			this.Definition = null;
			this.TargetEmpire = null;
			this.ReferenceEmpire = null;
			this.TimeOut = 0;
		}

		public AttitudeFeedbackDefinition Definition { get; private set; }

		/// <summary>
		/// Builds the localisation key for the next occurrence, capped at the definition's maximum.
		/// Example: a count of 0 gives Name_Occurrence1; with MaximumOccurrenceCount 3, a count of
		/// 5 gives Name_Occurrence3.
		/// </summary>
		public string GenerateLocalisationKey(int occurenceCount)
		{
			occurenceCount = Mathf.Min(occurenceCount + 1, Definition.MaximumOccurrenceCount);
			return string.Format("{0}_Occurrence{1}", Definition.Name, occurenceCount);
		}

		/// <summary>
		/// Lets the outer ReadXml drop history entries whose definition name no longer resolves or
		/// whose empires weren't restored.
		/// </summary>
		public bool IsValid()
		{
			if (Definition == null)
			{
				return false;
			}
			if (ReferenceEmpire == null || TargetEmpire == null)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// An unknown definition name only logs a warning and leaves Definition null, which IsValid
		/// later rejects. Saves older than version 2 carry a trailing ModifierData element, which
		/// is skipped here so the reader stays aligned.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			int version = reader.ReadVersionAttribute();
			reader.ReadStartElement();
			StaticString staticString = (StaticString)reader.ReadElementString<string>("AttitudeFeedbackDefinitionReference");
			IDatabase<AttitudeFeedbackDefinition> database = Databases.GetDatabase<AttitudeFeedbackDefinition>(false);
			AttitudeFeedbackDefinition attitudeFeedbackDefinition;
			if (database.TryGetValue(staticString, out attitudeFeedbackDefinition))
			{
				Definition = attitudeFeedbackDefinition;
			}
			else
			{
				Cyrotor.Diagnostics.LogWarning("Can't retrieve diplomatic relation score modifier definition {0}.", new object[]
				{
					staticString
				});
			}
			IGameService gameService = Services.GetService<IGameService>();
			Game game = gameService.Game as Game;
			int index = reader.ReadElementString<int>("ReferenceEmpireIndex");
			ReferenceEmpire = game.Empires[index];
			index = reader.ReadElementString<int>("TargetEmpireIndex");
			TargetEmpire = game.Empires[index];
			TimeOut = reader.ReadElementString<int>("TimeOut");
			Turn = reader.ReadElementString<int>("Turn");
			if (version < 2)
			{
				reader.Skip("ModifierData");
			}
		}

		public override string ToString()
		{
			return string.Format("{0} from empire {1} send to empire {2} at turn {3}.", new object[]
			{
				Definition.Name,
				ReferenceEmpire.Index,
				TargetEmpire.Index,
				Turn
			});
		}

		/// <summary>
		/// Elements are written in the exact order ReadXml reads them.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			Diagnostics.Assert(Definition != null && ReferenceEmpire != null && TargetEmpire != null);
			writer.WriteVersionAttribute(2);
			writer.WriteElementString<StaticString>("AttitudeFeedbackDefinitionReference", Definition.Name);
			writer.WriteElementString<int>("ReferenceEmpireIndex", ReferenceEmpire.Index);
			writer.WriteElementString<int>("TargetEmpireIndex", TargetEmpire.Index);
			writer.WriteElementString<int>("TimeOut", TimeOut);
			writer.WriteElementString<int>("Turn", Turn);
		}
	}

	#endregion

	#region Private class ModifierData

	/// <summary>
	/// Totals for one diplomatic relation score modifier: Value is the sum registered this turn,
	/// LastValue is the previous turn's total, and CategoryValue is the latest score for the
	/// modifier's category.
	/// </summary>
	private class ModifierData : IXmlSerializable
    {
	    public float CategoryValue;

	    public float LastValue;

	    public float Value;

	    public ModifierData(DiplomaticRelationScoreModifierDefinition definition)
	    {
		    this.Definition = definition;
	    }

	    public ModifierData()
	    {
		    this.Definition = null;
	    }

	    public DiplomaticRelationScoreModifierDefinition Definition { get; private set; }

	    /// <summary>
	    /// Change since last turn. Example: LastValue 2 and Value 5 give 3; a modifier not
	    /// registered this turn gives minus its last total.
	    /// </summary>
	    public float Diff
	    {
		    get
		    {
			    return this.Value - this.LastValue;
		    }
	    }

	    /// <summary>
	    /// All fields are attributes of the element, so they are read before ReadStartElement
	    /// consumes it. A saved reference equal to the old fortress key is renamed to the current
	    /// fortress key before the lookup. An unknown key logs an error and leaves Definition null.
	    /// </summary>
	    public void ReadXml(XmlReader reader)
	    {
		    StaticString key = (StaticString)reader.GetAttribute<string>("DiplomaticRelationScoreModifierDefinitionReference");
		    if (key == AILayer_Attitude.AttitudeScoreDefinitionReferences.OldFortressesOwnedInTheSameRegion)
		    {
			    key = AILayer_Attitude.AttitudeScoreDefinitionReferences.FortressesOwnedInTheSameRegion;
		    }
		    IDatabase<DiplomaticRelationScoreModifierDefinition> database = Databases.GetDatabase<DiplomaticRelationScoreModifierDefinition>(false);
		    DiplomaticRelationScoreModifierDefinition diplomaticRelationScoreModifierDefinition;
		    if (database.TryGetValue(key, out diplomaticRelationScoreModifierDefinition))
		    {
			    this.Definition = diplomaticRelationScoreModifierDefinition;
		    }
		    else
		    {
			    Cyrotor.Diagnostics.LogError("Can't retrieve diplomatic relation score modifier definition {0}.", new object[]
			    {
					key
			    });
		    }
		    this.LastValue = reader.GetAttribute<float>("LastValue");
		    this.Value = reader.GetAttribute<float>("Value");
		    this.CategoryValue = reader.GetAttribute<float>("CategoryValue");
		    reader.ReadStartElement();
	    }

	    /// <summary>
	    /// Definition must be set, because its Name is written as the reference key.
	    /// </summary>
	    public void WriteXml(XmlWriter writer)
	    {
		    writer.WriteAttributeString<StaticString>("DiplomaticRelationScoreModifierDefinitionReference", this.Definition.Name);
		    writer.WriteAttributeString<float>("LastValue", this.LastValue);
		    writer.WriteAttributeString<float>("Value", this.Value);
		    writer.WriteAttributeString<float>("CategoryValue", this.CategoryValue);
	    }
    }

	#endregion

	/// <summary>
	/// Candidate feedbacks built by GenerateFeedback, kept sorted by descending probability. They
	/// are not saved, and RunAIThread drops them when their TimeOut runs out.
	/// </summary>
	private List<Feedback> availableFeedbacks = new List<Feedback>();

	/// <summary>
	/// Feedbacks actually sent. ComputeProbabilityToSendFeedback uses them to space out repeats and
	/// ThrowFeedback uses them for the per-category cap; they are saved with the helper.
	/// </summary>
	private List<Feedback> feedbacksHistoric = new List<Feedback>();

	/// <summary>
	/// One entry per major empire as target, built in Initialize.
	/// </summary>
	private EmpireCommunicationData[] empireCommunicationDataByEmpire;

	private List<AttitudeFeedbackDefinition> attitudeFeedbackDefinitions = new List<AttitudeFeedbackDefinition>();

	private InterpreterContext interpreterContext;

	private PlayerController playerController;

	/// <summary>
	/// Tokens of the registry formula, produced once in Initialize and evaluated against
	/// interpreterContext.
	/// </summary>
	private object[] probabilityToSendFeedbackFormulaTokens;

	/// <summary>
	/// Reseeded from the turn number on each RunAIThread call, so the rolls repeat for the same
	/// turn.
	/// </summary>
	private System.Random random;

	private ITickableRepositoryAIHelper tickableRepositoryAIHelper;

	/// <summary>
	/// Turn in which RunAIThread last did its once-per-turn work; it is saved, so a reload within a
	/// turn doesn't repeat that work.
	/// </summary>
	public int LastTurnUpdate { get; set; }

	public TickableState State { get; set; }

	/// <summary>
	/// Scans the history for the latest turn of any feedback, of one with the same definition name,
	/// and of one from the same reference empire, each 0 when none is found. A definition already
	/// sent this turn gets 0. Otherwise the three turn gaps and the definition's ProbabilityBonus
	/// are fed to the formula, and ThrowFeedback reads its float result as a percentage. Example:
	/// at turn 10, with a last feedback at turn 7 and none of this type, the gaps are 3 and 10.
	/// </summary>
	private float ComputeProbabilityToSendFeedback(Feedback feedback)
	{
		int lastFeedbackTurn = 0;
		int lastSameDefinitionTurn = 0;
		int lastSameEmpireTurn = 0;
		Diagnostics.Assert(this.feedbacksHistoric != null);
		for (int i = 0; i < this.feedbacksHistoric.Count; i++)
		{
			Feedback feedback2 = this.feedbacksHistoric[i];
			lastFeedbackTurn = Mathf.Max(lastFeedbackTurn, feedback2.Turn);
			if (feedback2.Definition.Name == feedback.Definition.Name)
			{
				lastSameDefinitionTurn = Mathf.Max(lastSameDefinitionTurn, feedback2.Turn);
			}
			if (feedback2.ReferenceEmpire.Index == feedback.ReferenceEmpire.Index)
			{
				lastSameEmpireTurn = Mathf.Max(lastSameEmpireTurn, feedback2.Turn);
			}
		}
		int turn = this.Game.Turn;
		// Once the first feedback of a definition is sent in a turn, a second one that turn can't
		// pass, because the roll needs a positive probability. At turn 0 with no history the
		// result is also 0, since both turns equal 0.
		if (turn == lastSameDefinitionTurn)
		{
			return 0f;
		}
		this.interpreterContext.Register("TurnCountSinceLastFeedback", (float)(turn - lastFeedbackTurn));
		this.interpreterContext.Register("TurnCountSinceLastFeedbackOfTheSameType", (float)(turn - lastSameDefinitionTurn));
		this.interpreterContext.Register("TurnCountSinceLastFeedbackOfThisEmpire", (float)(turn - lastSameEmpireTurn));
		this.interpreterContext.Register("ProbabilityBonus", feedback.Definition.ProbabilityBonus);
		// Any result that isn't a boxed float logs an error and yields 0.
		object result = Interpreter.Execute(this.probabilityToSendFeedbackFormulaTokens, this.interpreterContext);
		if (result is float)
		{
			return (float)result;
		}
		Cyrotor.Diagnostics.LogError("Can't parse the result of ComputeProbabilityToSendFeedback formula: {0}", new object[]
		{
			result
		});
		return 0f;
	}

	/// <summary>
	/// Adds a candidate for each definition whose checks all pass, for the reference empire
	/// speaking to the target. The checks run in order: diplomatic prerequisites, then value
	/// triggers on Value, trend triggers on Diff, category triggers on CategoryValue, and finally
	/// context triggers. A trigger whose modifier has no entry fails. Nothing is generated while
	/// the reference's relation to the target is Unknown or Dead.
	/// </summary>
	private void GenerateFeedback(Empire targetEmpire, Empire referenceEmpire, EmpireCommunicationData empireCommunicationData)
	{
		Diagnostics.Assert(targetEmpire != null && referenceEmpire != null);
		Diagnostics.Assert(targetEmpire != referenceEmpire);
		DepartmentOfForeignAffairs agency = referenceEmpire.GetAgency<DepartmentOfForeignAffairs>();
		Diagnostics.Assert(agency != null);
		DiplomaticRelation diplomaticRelation = agency.GetDiplomaticRelation(targetEmpire);
		Diagnostics.Assert(diplomaticRelation != null && diplomaticRelation.State != null);
		if (diplomaticRelation.State.Name == DiplomaticRelationState.Names.Unknown || diplomaticRelation.State.Name == DiplomaticRelationState.Names.Dead)
		{
			return;
		}
		AttitudeModifierDataFromEmpire attitudeModifierDataFromEmpire = empireCommunicationData.AttitudeModifierDataFromEmpire[referenceEmpire.Index];
		Diagnostics.Assert(attitudeModifierDataFromEmpire != null);
		Diagnostics.Assert(attitudeModifierDataFromEmpire.ModifierDataArray != null);
		Diagnostics.Assert(this.attitudeFeedbackDefinitions != null);
		for (int i = 0; i < this.attitudeFeedbackDefinitions.Count; i++)
		{
			AttitudeFeedbackDefinition attitudeFeedbackDefinition = this.attitudeFeedbackDefinitions[i];
			Diagnostics.Assert(attitudeFeedbackDefinition != null);
			bool prerequisitesMet = true;
			if (attitudeFeedbackDefinition.DiplomaticPrerequisites != null)
			{
				for (int j = 0; j < attitudeFeedbackDefinition.DiplomaticPrerequisites.Length; j++)
				{
					IDiplomaticRelationPrerequisite diplomaticRelationPrerequisite = (IDiplomaticRelationPrerequisite)attitudeFeedbackDefinition.DiplomaticPrerequisites[j];
					// &= keeps evaluating every prerequisite even after one fails; the result is
					// true only when all of them pass.
					prerequisitesMet &= diplomaticRelationPrerequisite.Check(referenceEmpire, targetEmpire);
				}
			}
			if (prerequisitesMet)
			{
				bool triggersMet = true;
				if (attitudeFeedbackDefinition.ValueRangeTriggers != null)
				{
					for (int k = 0; k < attitudeFeedbackDefinition.ValueRangeTriggers.Length; k++)
					{
						AttitudeFeedbackDefinition.AttitudeRangeTrigger trigger = attitudeFeedbackDefinition.ValueRangeTriggers[k];
						ModifierData modifierData = attitudeModifierDataFromEmpire.ModifierDataArray.FirstOrDefault((ModifierData match) => match.Definition.Name == trigger.ModifierName);
						triggersMet &= (modifierData != null && trigger.Check(modifierData.Value));
					}
				}
				if (triggersMet)
				{
					if (attitudeFeedbackDefinition.TrendRangeTriggers != null)
					{
						for (int l = 0; l < attitudeFeedbackDefinition.TrendRangeTriggers.Length; l++)
						{
							AttitudeFeedbackDefinition.AttitudeRangeTrigger trigger = attitudeFeedbackDefinition.TrendRangeTriggers[l];
							ModifierData trendModifierData = attitudeModifierDataFromEmpire.ModifierDataArray.FirstOrDefault((ModifierData match) => match.Definition.Name == trigger.ModifierName);
							triggersMet &= (trendModifierData != null && trigger.Check(trendModifierData.Diff));
						}
					}
					if (triggersMet)
					{
						if (attitudeFeedbackDefinition.CategoryValueRangeTriggers != null)
						{
							for (int m = 0; m < attitudeFeedbackDefinition.CategoryValueRangeTriggers.Length; m++)
							{
								AttitudeFeedbackDefinition.AttitudeRangeTrigger trigger = attitudeFeedbackDefinition.CategoryValueRangeTriggers[m];
								ModifierData categoryModifierData = attitudeModifierDataFromEmpire.ModifierDataArray.FirstOrDefault((ModifierData match) => match.Definition.Name == trigger.ModifierName);
								triggersMet &= (categoryModifierData != null && trigger.Check(categoryModifierData.CategoryValue));
							}
						}
						if (triggersMet)
						{
							if (attitudeFeedbackDefinition.ContextValueRangeTriggers != null)
							{
								for (int n = 0; n < attitudeFeedbackDefinition.ContextValueRangeTriggers.Length; n++)
								{
									AttitudeFeedbackDefinition.ContextRangeTrigger contextRangeTrigger = attitudeFeedbackDefinition.ContextValueRangeTriggers[n];
									float contextValue;
									// A missing context variable only logs a warning and leaves
									// triggersMet untouched, so the trigger is treated as passed.
									if (!empireCommunicationData.TryGetContextValue(referenceEmpire as MajorEmpire, contextRangeTrigger.VariableName, out contextValue))
									{
										Cyrotor.Diagnostics.LogWarning("Can't check the trigger because context variable {0} doesn't exists. TargetEmpire = {1}, ReferenceEmpire = {2}.", new object[]
										{
											contextRangeTrigger.VariableName,
											targetEmpire.Index,
											referenceEmpire.Index
										});
									}
									else
									{
										triggersMet &= contextRangeTrigger.Check(contextValue);
									}
								}
							}
							Diagnostics.Assert(this.availableFeedbacks != null);
							if (triggersMet)
							{
								Feedback feedback = new Feedback(attitudeFeedbackDefinition, targetEmpire, referenceEmpire);
								feedback.Turn = this.Game.Turn;
								this.availableFeedbacks.Add(feedback);
								continue;
							}
						}
					}
				}
			}
		}
		// Re-sorts the whole candidate list, not only the new entries, by descending probability.
		// Sort recomputes the probability for each comparison.
		this.availableFeedbacks.Sort((Feedback left, Feedback right) => -1 * this.ComputeProbabilityToSendFeedback(left).CompareTo(this.ComputeProbabilityToSendFeedback(right)));
	}

	/// <summary>
	/// Runs GenerateFeedback for every ordered pair of target and reference empire. It skips the
	/// pair where j equals i, which relies on each target's position matching its empire Index.
	/// </summary>
	private void GenerateFeedbacks()
	{
		Diagnostics.Assert(this.empireCommunicationDataByEmpire != null);
		for (int i = 0; i < this.empireCommunicationDataByEmpire.Length; i++)
		{
			EmpireCommunicationData empireCommunicationData = this.empireCommunicationDataByEmpire[i];
			for (int j = 0; j < empireCommunicationData.AttitudeModifierDataFromEmpire.Length; j++)
			{
				if (j != i)
				{
					AttitudeModifierDataFromEmpire attitudeModifierDataFromEmpire = empireCommunicationData.AttitudeModifierDataFromEmpire[j];
					this.GenerateFeedback(empireCommunicationData.TargetEmpire, attitudeModifierDataFromEmpire.ReferenceEmpire, empireCommunicationData);
				}
			}
		}
	}

	/// <summary>
	/// Builds a fixed-width text table with one block per target empire and logs it in one call.
	/// Each row lists a candidate aimed at that target with its timeout, turn, probability,
	/// category, and the count of sent feedbacks of that category against the definition's maximum.
	/// </summary>
	private void LogAvailableFeedbacks()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.AppendLine("[AI] Communication Helper Report.");
		Diagnostics.Assert(this.empireCommunicationDataByEmpire != null);
		for (int i = 0; i < this.empireCommunicationDataByEmpire.Length; i++)
		{
			EmpireCommunicationData empireCommunicationData = this.empireCommunicationDataByEmpire[i];
			Empire targetEmpire = empireCommunicationData.TargetEmpire;
			stringBuilder.Append("|--------------------------------------------------------------------------------------------------------------------------------------------|\n");
			string text = string.Empty;
			text = string.Format("| {0}", targetEmpire).PadRight(19, ' ');
			stringBuilder.Append(text);
			Diagnostics.Assert(this.feedbacksHistoric != null);
			// This is the latest turn over the whole history, not only feedbacks sent to this
			// target.
			int lastFeedbackTurn = this.feedbacksHistoric.Aggregate(0, (int current, Feedback oldFeedback) => Mathf.Max(current, oldFeedback.Turn));
			text = string.Format("| Last feedback turn: {0}", lastFeedbackTurn).PadRight(122, ' ');
			stringBuilder.Append(text);
			stringBuilder.Append("|\n");
			stringBuilder.Append("|------------------|-----------------------------------------------------|---------|---------|---------|---------------------------|---------|\n");
			stringBuilder.Append("| Reference Empire | Feedback name                                       | TimeOut | Turn    | Proba   | Category                  | Count   |\n");
			stringBuilder.Append("|------------------|-----------------------------------------------------|---------|---------|---------|---------------------------|---------|\n");
			List<Feedback> list = this.availableFeedbacks.FindAll((Feedback match) => match.TargetEmpire == targetEmpire);
			if (list.Count > 0)
			{
				for (int j = 0; j < list.Count; j++)
				{
					Feedback feedback = list[j];
					text = string.Format("| From {0}", feedback.ReferenceEmpire).PadRight(19, ' ');
					stringBuilder.Append(text);
					text = string.Format("| {0}", feedback.Definition.Name).PadRight(54, ' ');
					stringBuilder.Append(text);
					text = string.Format("| {0}", feedback.TimeOut).PadRight(10, ' ');
					stringBuilder.Append(text);
					text = string.Format("| {0}", feedback.Turn).PadRight(10, ' ');
					stringBuilder.Append(text);
					text = string.Format("| {0}%", this.ComputeProbabilityToSendFeedback(feedback).ToString("0.0")).PadRight(10, ' ');
					stringBuilder.Append(text);
					text = string.Format("| {0}", feedback.Definition.Category).PadRight(28, ' ');
					stringBuilder.Append(text);
					int categoryCount = this.feedbacksHistoric.Count((Feedback match) => match.TargetEmpire == targetEmpire && match.Definition.Category == feedback.Definition.Category);
					text = string.Format("| {0}/{1}", categoryCount, feedback.Definition.MaximumOccurrenceCount).PadRight(10, ' ');
					stringBuilder.Append(text);
					stringBuilder.Append("|\n");
				}
			}
			else
			{
				stringBuilder.Append("| No feedbacks     |                                                     |         |         |         |                           |         |\n");
			}
			stringBuilder.Append("|------------------|-----------------------------------------------------|---------|---------|---------|---------------------------|---------|\n");
			stringBuilder.Append('\n');
		}
		Cyrotor.Diagnostics.Log(stringBuilder.ToString());
	}

	/// <summary>
	/// Only human-controlled targets receive feedbacks, and only from AI-controlled references.
	/// Candidates are tried in list order, highest probability first after GenerateFeedback's sort.
	/// Each must be under the cap for its category to that target and then pass a random roll
	/// before an order is posted through the server player controller.
	/// </summary>
	private void ThrowFeedback()
	{
		Diagnostics.Assert(this.empireCommunicationDataByEmpire != null);
		for (int i = 0; i < this.empireCommunicationDataByEmpire.Length; i++)
		{
			EmpireCommunicationData empireCommunicationData = this.empireCommunicationDataByEmpire[i];
			Empire targetEmpire = empireCommunicationData.TargetEmpire;
			if (!targetEmpire.IsControlledByAI)
			{
				for (int j = 0; j < this.availableFeedbacks.Count; j++)
				{
					Feedback feedback = this.availableFeedbacks[j];
					if (feedback.TargetEmpire.Index == targetEmpire.Index)
					{
						Diagnostics.Assert(feedback.ReferenceEmpire != null);
						if (feedback.ReferenceEmpire.IsControlledByAI)
						{
							// The cap counts sent feedbacks by category and target, but the limit
							// comes from this definition. Example: with MaximumOccurrenceCount 2
							// and two feedbacks of this category already sent to the target, no
							// more of it is sent.
							int sentCategoryCount = this.feedbacksHistoric.Count((Feedback match) => match.TargetEmpire == targetEmpire && match.Definition.Category == feedback.Definition.Category);
							if (sentCategoryCount < feedback.Definition.MaximumOccurrenceCount)
							{
								float probability = this.ComputeProbabilityToSendFeedback(feedback);
								float roll = (float)this.random.NextDouble() * 100f;
								// A roll in [0, 100) against a percentage. Example: with probability = 30
								// the feedback is sent when roll >= 70, which is about 30% of
								// rolls. A probability of 0 or less never sends, and 100 or more
								// always sends.
								if (roll >= 100f - probability)
								{
									// Adding the feedback to the history with the current turn
									// makes later ComputeProbabilityToSendFeedback calls this turn
									// return 0 for the same definition.
									feedback.Turn = this.Game.Turn;
									this.feedbacksHistoric.Add(feedback);
									// sentCategoryCount is the count before this send, so the first send uses
									// "_Occurrence1". Example: with MaximumOccurrenceCount = 3 and
									// sentCategoryCount = 2, the key is "Name_Occurrence3".
									OrderSendAIAttitudeFeedback order = new OrderSendAIAttitudeFeedback(feedback.ReferenceEmpire.Index, feedback.TargetEmpire.Index, (StaticString)feedback.GenerateLocalisationKey(sentCategoryCount));
									this.PlayerController.PostOrder(order);
									Cyrotor.Diagnostics.Log("[AI] Send feedback {0}", new object[]
									{
										feedback
									});
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Must run after Initialize, because it fills the per-empire objects built there and asserts
	/// that their count matches the save. Saves older than version 2 restore only LastTurnUpdate
	/// and the base data. History entries that fail IsValid are dropped.
	/// </summary>
	public override void ReadXml(XmlReader reader)
	{
		Diagnostics.Assert(reader != null);
		int version = reader.ReadVersionAttribute();
		this.LastTurnUpdate = reader.GetAttribute<int>("LastTurnUpdate");
		base.ReadXml(reader);
		if (version >= 2)
		{
			int count = reader.GetAttribute<int>("Count");
			reader.ReadStartElement("EmpireCommunicationDataByEmpire");
			Diagnostics.Assert(this.empireCommunicationDataByEmpire != null);
			Diagnostics.Assert(this.empireCommunicationDataByEmpire.Length == count);
			for (int i = 0; i < count; i++)
			{
				EmpireCommunicationData empireCommunicationData = this.empireCommunicationDataByEmpire[i];
				reader.ReadElementSerializable(ref empireCommunicationData);
			}
			reader.ReadEndElement("EmpireCommunicationDataByEmpire");
			count = reader.GetAttribute<int>("Count");
			reader.ReadStartElement("FeedbacksHistoric");
			Diagnostics.Assert(this.feedbacksHistoric != null);
			for (int j = 0; j < count; j++)
			{
				Feedback feedback = new Feedback();
				reader.ReadElementSerializable(ref feedback);
				if (feedback.IsValid())
				{
					this.feedbacksHistoric.Add(feedback);
				}
			}
			reader.ReadEndElement("FeedbacksHistoric");
		}
	}

	/// <summary>
	/// Element order mirrors ReadXml: the version and LastTurnUpdate attributes, the base data, the
	/// per-empire data, then the history. Candidate feedbacks are not written.
	/// </summary>
	public override void WriteXml(XmlWriter writer)
	{
		Diagnostics.Assert(writer != null);
		int version = writer.WriteVersionAttribute(2);
		writer.WriteAttributeString<int>("LastTurnUpdate", this.LastTurnUpdate);
		base.WriteXml(writer);
		if (version >= 2)
		{
			writer.WriteStartElement("EmpireCommunicationDataByEmpire");
			Diagnostics.Assert(this.empireCommunicationDataByEmpire != null);
			writer.WriteAttributeString<int>("Count", this.empireCommunicationDataByEmpire.Length);
			for (int i = 0; i < this.empireCommunicationDataByEmpire.Length; i++)
			{
				IXmlSerializable iXmlSerializable = this.empireCommunicationDataByEmpire[i];
				writer.WriteElementSerializable(ref iXmlSerializable);
			}
			writer.WriteEndElement();
			writer.WriteStartElement("FeedbacksHistoric");
			Diagnostics.Assert(this.feedbacksHistoric != null);
			writer.WriteAttributeString<int>("Count", this.feedbacksHistoric.Count);
			for (int j = 0; j < this.feedbacksHistoric.Count; j++)
			{
				IXmlSerializable iXmlSerializable = this.feedbacksHistoric[j];
				writer.WriteElementSerializable(ref iXmlSerializable);
			}
			writer.WriteEndElement();
		}
	}

	/// <summary>
	/// Looks up the controller with id server on first use and caches it. While Game or the
	/// repository is missing it returns null and retries on the next access.
	/// </summary>
	private PlayerController PlayerController
	{
		get
		{
			if (this.playerController == null && this.Game != null)
			{
				IPlayerControllerRepositoryControl playerControllerRepositoryControl = this.Game.Services.GetService<IPlayerControllerRepositoryService>() as IPlayerControllerRepositoryControl;
				if (playerControllerRepositoryControl != null)
				{
					this.playerController = playerControllerRepositoryControl.GetPlayerControllerById((StaticString)"server");
				}
			}
			return this.playerController;
		}
	}

	/// <summary>
	/// Registers with the tickable repository and publishes itself as ICommunicationAIHelper. It
	/// then builds the per-target data from the major empires in game order, loads every attitude
	/// feedback definition, and tokenizes the probability formula, which defaults to "0" when the
	/// registry has none.
	/// </summary>
	public override IEnumerator Initialize(IServiceContainer serviceContainer, Game game)
	{
		yield return base.Initialize(serviceContainer, game);
		yield return this.BindService<ITickableRepositoryAIHelper>(serviceContainer, delegate(ITickableRepositoryAIHelper service)
		{
			this.tickableRepositoryAIHelper = service;
		});
		this.tickableRepositoryAIHelper.Register(this);
		serviceContainer.AddService<ICommunicationAIHelper>(this);
		// Major empires keep their order from game.Empires, and their positions here become the
		// array indices used everywhere else.
		MajorEmpire[] majorEmpires = Array.ConvertAll<Empire, MajorEmpire>(Array.FindAll<Empire>(game.Empires, (Empire match) => match is MajorEmpire), (Empire empire) => empire as MajorEmpire);
		this.empireCommunicationDataByEmpire = new EmpireCommunicationData[majorEmpires.Length];
		for (int index = 0; index < majorEmpires.Length; index++)
		{
			MajorEmpire majorEmpire = majorEmpires[index];
			this.empireCommunicationDataByEmpire[index] = new EmpireCommunicationData(majorEmpire, majorEmpires);
		}
		Diagnostics.Assert(this.attitudeFeedbackDefinitions != null);
		IDatabase<AttitudeFeedbackDefinition> database = Databases.GetDatabase<AttitudeFeedbackDefinition>(false);
		if (database != null)
		{
			this.attitudeFeedbackDefinitions.AddRange(database);
		}
		else
		{
			Cyrotor.Diagnostics.LogWarning("Can't retrieve the attitude feedback database.");
		}
		string formula = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>((StaticString)"AI/AIHelpers/CommunicationAIHelper/ProbabilityToSendAIAttitudeFeedbackFormula", "0");
		this.interpreterContext = new InterpreterContext(null);
		this.probabilityToSendFeedbackFormulaTokens = Interpreter.InfixTransform(formula);
		yield break;
	}

	/// <summary>
	/// majorEmpire selects the target's data and referenceEmpire selects the slot inside it.
	/// </summary>
	public void RegisterAttitudeChange(MajorEmpire referenceEmpire, MajorEmpire majorEmpire, AILayer_Attitude.Attitude attitudeScore)
	{
		Diagnostics.Assert(this.empireCommunicationDataByEmpire != null);
		EmpireCommunicationData empireCommunicationData = this.empireCommunicationDataByEmpire[majorEmpire.Index];
		empireCommunicationData.RegisterAttitudeChange(referenceEmpire, attitudeScore);
	}

	/// <summary>
	/// Stores the diplomacy context for referenceEmpire inside majorEmpire's data, overwriting the
	/// values from earlier calls.
	/// </summary>
	public void RegisterDiplomacyAgentGroupChange(MajorEmpire referenceEmpire, MajorEmpire majorEmpire, AgentGroup diplomacyAgentGroup)
	{
		Diagnostics.Assert(this.empireCommunicationDataByEmpire != null);
		EmpireCommunicationData empireCommunicationData = this.empireCommunicationDataByEmpire[majorEmpire.Index];
		empireCommunicationData.RegisterDiplomacyAgentGroupChange(referenceEmpire, diplomacyAgentGroup);
	}

	/// <summary>
	/// Drops the references to the per-empire data, the repository and the controller before the
	/// base release; the other lists are left as they are.
	/// </summary>
	public override void Release()
	{
		this.empireCommunicationDataByEmpire = null;
		this.tickableRepositoryAIHelper = null;
		this.playerController = null;
		base.Release();
	}

	/// <summary>
	/// Random is reseeded on every call, but the rest runs only once per new turn. All modifier
	/// totals move to LastValue and reset to zero. Then each candidate's TimeOut drops by one and
	/// those at zero or below are removed, iterating backwards so RemoveAt doesn't skip entries.
	/// </summary>
	public override void RunAIThread()
	{
		base.RunAIThread();
		this.random = new System.Random(this.Game.Turn);
		if (this.Game.Turn == this.LastTurnUpdate)
		{
			return;
		}
		this.LastTurnUpdate = this.Game.Turn;
		for (int i = 0; i < this.empireCommunicationDataByEmpire.Length; i++)
		{
			EmpireCommunicationData empireCommunicationData = this.empireCommunicationDataByEmpire[i];
			for (int j = 0; j < empireCommunicationData.AttitudeModifierDataFromEmpire.Length; j++)
			{
				AttitudeModifierDataFromEmpire attitudeModifierDataFromEmpire = empireCommunicationData.AttitudeModifierDataFromEmpire[j];
				attitudeModifierDataFromEmpire.BeginTurn();
			}
		}
		for (int k = this.availableFeedbacks.Count - 1; k >= 0; k--)
		{
			Feedback feedback = this.availableFeedbacks[k];
			feedback.TimeOut--;
			if (feedback.TimeOut <= 0)
			{
				this.availableFeedbacks.RemoveAt(k);
			}
		}
	}

	/// <summary>
	/// GenerateFeedbacks must run first so that ThrowFeedback sees this tick's candidates; the
	/// state is then set to NoTick.
	/// </summary>
	public void Tick()
	{
		this.GenerateFeedbacks();
		this.ThrowFeedback();
		this.State = TickableState.NoTick;
	}
}
