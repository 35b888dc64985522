using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

/// <summary>
/// The game's quests, on the server: it triggers them (a Quest and the QuestBehaviour that runs
/// its definition's tree), runs every behaviour on each game event, applies the instructions the
/// behaviours push to their quests and sends them to the clients (OrderUpdateQuest), and ends the
/// quests that complete or fail (journal, OrderCompleteQuest, EventQuestComplete or
/// EventQuestFailed). It keeps the quests in progress (IQuestRepositoryService), the quest markers,
/// the global quest variables and the quest targets the quests lock, and the rewards that quests
/// put on the killing of armies (IQuestRewardRepositoryService).
/// </summary>
public class QuestManager : GameAncillary, IService, IQuestManagementService, IQuestRepositoryService, IQuestRewardRepositoryService
{
	public static readonly StaticString ReasonTriggered = new StaticString("QuestTriggered");

	public static readonly StaticString ReasonInvalidQuestDefinition = new StaticString("InvalidQuestDefinition");

	public static readonly StaticString ReasonInvalidEmpire = new StaticString("InvalidEmpire");

	public static readonly StaticString ReasonAlreadyInProgress = new StaticString("QuestAlreadyInProgress");

	public static readonly StaticString ReasonAlreadyDone = new StaticString("QuestAlreadyDone");

	public static readonly StaticString ReasonInvalidBehaviour = new StaticString("InvalidQuestBehaviour");

	public static readonly StaticString ReasonNoGuid = new StaticString("NoQuestGUID");

	private readonly Dictionary<ulong, Quest> quests = new Dictionary<ulong, Quest>();

	private readonly Dictionary<ulong, QuestBehaviour> questBehaviours = new Dictionary<ulong, QuestBehaviour>();

	private readonly Dictionary<ulong, QuestMarker> questMarkers = new Dictionary<ulong, QuestMarker>();

	private readonly Dictionary<int, List<QuestTarget>> lockedQuestTargets = new Dictionary<int, List<QuestTarget>>();

	/// <summary>
	/// The quest world effects that last some turns: the order that removes each, and the turn it
	/// ends on.
	/// </summary>
	private readonly List<KeyValuePair<OrderQuestWorldEffect, int>> worldEffectEnds = new List<KeyValuePair<OrderQuestWorldEffect, int>>();

	private IEventService eventService;

	private readonly Dictionary<ulong, Droplist> armiesKillRewards = new Dictionary<ulong, Droplist>();

	private readonly Dictionary<ulong, IDroppableWithRewardAllocation> armiesKilledRewards = new Dictionary<ulong, IDroppableWithRewardAllocation>();

	private IGameEntityRepositoryService gameEntityRepositoryService;

	public QuestManager()
	{
		this.State = new QuestManagerState();
	}

	public event EventHandler<QuestRepositoryChangeEventArgs> QuestRepositoryChange;

	public int Count
	{
		get
		{
			return this.quests.Count;
		}
	}

	public QuestManagerState State { get; private set; }

	/// <summary>
	/// The armies whose killing a quest rewards, with the drop list of the reward.
	/// </summary>
	public Dictionary<ulong, Droplist> ArmiesKillRewards
	{
		get
		{
			return this.armiesKillRewards;
		}
	}

	/// <summary>
	/// The rewards drawn, for the empire that killed them, for the armies of ArmiesKillRewards
	/// that have been destroyed.
	/// </summary>
	public Dictionary<ulong, IDroppableWithRewardAllocation> ArmiesKilledRewards
	{
		get
		{
			return this.armiesKilledRewards;
		}
	}

	public IGameEntity this[GameEntityGUID guid]
	{
		get
		{
			return this.quests[guid];
		}
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<IQuestManagementService>(this);
		serviceContainer.AddService<IQuestRepositoryService>(this);
		serviceContainer.AddService<IQuestRewardRepositoryService>(this);
		this.eventService = Services.GetService<IEventService>();
		if (this.eventService != null)
		{
			this.eventService.EventRaise += this.EventService_EventRaise;
		}
		else
		{
			Diagnostics.LogError("Wasn't able to find the event service.");
		}

		yield return base.BindService<IGameEntityRepositoryService>(serviceContainer, delegate(IGameEntityRepositoryService service)
		{
			this.gameEntityRepositoryService = service;
		});
	}

	#region Triggers

	/// <summary>
	/// Starts the quest for the empire: a new quest (rewards drawn, variables set), its behaviour
	/// registered and run once. Unless forced, an empire is not given a quest it runs already or
	/// has already done.
	/// </summary>
	public StaticString ForceTrigger(QuestDefinition questDefinition, Empire empire, bool force)
	{
		return this.Trigger(questDefinition, empire, force, GameEntityGUID.Zero);
	}

	/// <summary>
	/// Begins, for the empire whose army interacts with a point of interest, the first quest the
	/// interaction gives: a quest whose definition carries the interaction's tags (e.g. "Talk")
	/// and the type of the point of interest (e.g. "QuestLocation"), that the empire neither runs
	/// nor has done; the point of interest is its quest giver. Returns the quest begun, or null.
	/// </summary>
	public Quest TriggerInteractionQuest(Empire empire, PointOfInterest pointOfInterest, Tags interactionTags)
	{
		IDatabase<QuestDefinition> database = Databases.GetDatabase<QuestDefinition>(false);
		if (database == null || empire == null || pointOfInterest == null)
		{
			return null;
		}

		foreach (QuestDefinition questDefinition in database.GetValues())
		{
			if ((interactionTags != null && !questDefinition.Tags.Contains(interactionTags)) || !questDefinition.Tags.Contains(pointOfInterest.Type))
			{
				continue;
			}

			if (this.Trigger(questDefinition, empire, false, pointOfInterest.GUID) == QuestManager.ReasonTriggered)
			{
				return this.quests.Values.LastOrDefault((Quest match) => match.QuestDefinition == questDefinition && (match.EmpireBits & empire.Bits) != 0);
			}
		}

		return null;
	}

	private StaticString Trigger(QuestDefinition questDefinition, Empire empire, bool force, GameEntityGUID questGiverGUID)
	{
		if (questDefinition == null || questDefinition.Root == null)
		{
			return QuestManager.ReasonInvalidQuestDefinition;
		}

		if (empire == null)
		{
			return QuestManager.ReasonInvalidEmpire;
		}

		if (!force)
		{
			if (this.quests.Values.Any((Quest match) => match.QuestDefinition == questDefinition && (match.EmpireBits & empire.Bits) != 0))
			{
				return QuestManager.ReasonAlreadyInProgress;
			}

			DepartmentOfInternalAffairs departmentOfInternalAffairs = empire.GetAgency<DepartmentOfInternalAffairs>();
			if (departmentOfInternalAffairs != null && departmentOfInternalAffairs.QuestJournal != null)
			{
				foreach (QuestState questState in new QuestState[] { QuestState.Completed, QuestState.Failed })
				{
					if (departmentOfInternalAffairs.QuestJournal.Read(questState).Any((Quest match) => match.QuestDefinition == questDefinition))
					{
						return QuestManager.ReasonAlreadyDone;
					}
				}
			}
		}

		GameEntityGUID questGUID = (this.gameEntityRepositoryService != null) ? this.gameEntityRepositoryService.GenerateGUID() : GameEntityGUID.Zero;
		if (!questGUID.IsValid)
		{
			return QuestManager.ReasonNoGuid;
		}

		this.State.Empire = empire;
		this.State.QuestDefinition = questDefinition;
		List<QuestVariable> questVariables = this.CreateQuestVariables(questDefinition, empire);
		this.State.QuestVariables = questVariables;
		QuestReward[] questRewards = this.CreateQuestRewards(questDefinition, empire, questVariables);
		Quest quest = new Quest(questGUID, questDefinition, questRewards, questGiverGUID);
		quest.EmpireBits = empire.Bits;
		quest.QuestState = QuestState.InProgress;
		quest.TurnWhenStarted = (base.Game != null) ? base.Game.Turn : 0;
		QuestBehaviour questBehaviour = new QuestBehaviour(quest, empire, questVariables.ToArray(), new QuestInstruction[0], new Dictionary<Region, List<string>>());
		if (!questBehaviour.Initialize())
		{
			Diagnostics.LogError("[Quest] The behaviour of quest '{0}' could not be initialized.", questDefinition.Name);
			questBehaviour.Release();
			return QuestManager.ReasonInvalidBehaviour;
		}

		this.questBehaviours.Add(quest.GUID, questBehaviour);
		if (empire.PlayerControllers.Server != null)
		{
			empire.PlayerControllers.Server.PostOrder(new OrderBeginQuest(empire.Index, quest, quest.QuestGiverGUID));
		}

		this.BeginQuest(quest, empire);
		this.Execute(questBehaviour);
		return QuestManager.ReasonTriggered;
	}

	/// <summary>
	/// A quest begun for the empire: it enters the repository and the empire's journal, and the
	/// event is raised. The server does it as it triggers the quest; a client whose game is not
	/// the server's does it as it processes the quest's OrderBeginQuest.
	/// </summary>
	public void BeginQuest(Quest quest, Empire empire)
	{
		this.Register(quest);
		DepartmentOfInternalAffairs agency = empire.GetAgency<DepartmentOfInternalAffairs>();
		if (agency != null && agency.QuestJournal != null)
		{
			agency.QuestJournal.Register(quest);
		}

		if (this.eventService != null)
		{
			this.eventService.Notify(new EventQuestBegun(empire, quest));
		}
	}

	/// <summary>
	/// A quest in progress here, or done or in progress in an empire's journal; null if none.
	/// </summary>
	public Quest FindQuest(GameEntityGUID questGUID)
	{
		Quest quest;
		if (this.quests.TryGetValue(questGUID, out quest))
		{
			return quest;
		}

		Game game = base.Game;
		if (game != null && game.Empires != null)
		{
			foreach (Empire empire in game.Empires)
			{
				DepartmentOfInternalAffairs agency = (empire != null) ? empire.GetAgency<DepartmentOfInternalAffairs>() : null;
				if (agency == null || agency.QuestJournal == null)
				{
					continue;
				}

				foreach (QuestState questState in new QuestState[] { QuestState.InProgress, QuestState.Completed, QuestState.Failed })
				{
					quest = agency.QuestJournal.Read(questState).FirstOrDefault((Quest match) => match.GUID == questGUID);
					if (quest != null)
					{
						return quest;
					}
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Runs at the beginning of each turn, on the server: the behaviours of the quests in progress
	/// get no event (the nodes that check the game's state run) and the quests they end are closed.
	/// </summary>
	public void OnBeginTurn()
	{
		foreach (QuestBehaviour questBehaviour in this.questBehaviours.Values.ToArray())
		{
			this.Execute(questBehaviour);
		}

		int turn = (base.Game != null) ? base.Game.Turn : 0;
		Empire server = (base.Game != null && base.Game.Empires != null) ? base.Game.Empires.FirstOrDefault((Empire match) => match != null && match.PlayerControllers.Server != null) : null;
		foreach (KeyValuePair<OrderQuestWorldEffect, int> worldEffectEnd in this.worldEffectEnds.ToArray())
		{
			if (worldEffectEnd.Value <= turn && server != null)
			{
				this.worldEffectEnds.Remove(worldEffectEnd);
				server.PlayerControllers.Server.PostOrder(worldEffectEnd.Key);
			}
		}
	}

	/// <summary>
	/// A quest world effect that lasts some turns is removed (by the server, as a turn begins)
	/// once they are over.
	/// </summary>
	public void OnWorldEffectApplied(string worldEffectName, int empireIndex, int duration)
	{
		if (duration > 0)
		{
			int turn = (base.Game != null) ? base.Game.Turn : 0;
			this.worldEffectEnds.Add(new KeyValuePair<OrderQuestWorldEffect, int>(new OrderQuestWorldEffect(worldEffectName, false, false, empireIndex, 0), turn + duration));
		}
	}

	#endregion

	#region Quest variables, rewards and ranks

	/// <summary>
	/// The killing of the army will give a reward of the drop list; an unknown drop list is
	/// ignored.
	/// </summary>
	public void AddRewardForArmyKill(GameEntityGUID armyGUID, StaticString droplistName)
	{
		IDatabase<Droplist> database = Databases.GetDatabase<Droplist>(false);
		Droplist droplist;
		if (database == null || StaticString.IsNullOrEmpty(droplistName) || !database.TryGetValue(droplistName, out droplist))
		{
			Diagnostics.LogWarning("[Quest] No drop list named '{0}' for the killing of the army {1}.", droplistName, armyGUID);
			return;
		}

		this.armiesKillRewards[armyGUID] = droplist;
	}

	public QuestVariable GetQuestVariableByName(StaticString variableName)
	{
		foreach (List<QuestVariable> globalQuestVariables in this.State.GlobalQuestVariables.Values)
		{
			QuestVariable questVariable = globalQuestVariables.FirstOrDefault((QuestVariable match) => (StaticString)match.Name == variableName);
			if (questVariable != null)
			{
				return questVariable;
			}
		}

		return null;
	}

	public bool IsDroppableRewaredByQuestsInProgress(Empire empire, IDroppable droppable)
	{
		if (empire == null || droppable == null)
		{
			return false;
		}

		foreach (Quest quest in this.quests.Values)
		{
			if (quest.QuestState != QuestState.InProgress || (quest.EmpireBits & empire.Bits) == 0 || quest.QuestRewards == null)
			{
				continue;
			}

			foreach (QuestReward questReward in quest.QuestRewards)
			{
				if (questReward != null && questReward.Droppables != null && questReward.Droppables.Any((IDroppable match) => match != null && match.Equals(droppable)))
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Ranks the quests of the same global definition (one for each participating empire): a
	/// finished quest before one in progress (the earlier finished first), then by completed steps,
	/// then by the progression of the step (the empire's own progression when participants share
	/// the win). Only strictly better participants push the rank down.
	/// </summary>
	public int GetGlobalQuestRank(Quest quest, ref int questRankData, string questStepName)
	{
		Quest[] participants = this.GetParticipantQuests(quest);
		questRankData = participants.Length;
		float[] score = this.GetRankScore(quest, questStepName);
		int rank = 0;
		foreach (Quest participant in participants)
		{
			if (participant.GUID == quest.GUID)
			{
				continue;
			}

			float[] other = this.GetRankScore(participant, questStepName);
			for (int index = 0; index < score.Length; index++)
			{
				if (other[index] != score[index])
				{
					if (other[index] > score[index])
					{
						rank++;
					}

					break;
				}
			}
		}

		return rank;
	}

	/// <summary>
	/// The empire's progression in the step ("3/5"), followed by its rank among the participants
	/// ("#2/4").
	/// </summary>
	public string GetGlobalProgressionString(Quest quest, StaticString questStepName)
	{
		bool personnal = quest.QuestDefinition.GlobalWinner == GlobalQuestWinner.Participants;
		string progression = quest.GetNonGlobalProgressionString(questStepName, personnal);
		int participants = 0;
		int rank = this.GetGlobalQuestRank(quest, ref participants, questStepName);
		string ranking = "#" + (rank + 1) + "/" + participants;
		return string.IsNullOrEmpty(progression) ? ranking : progression + " " + ranking;
	}

	#endregion

	#region Markers and targets

	public IEnumerable<QuestMarker> GetMarkersByBoundTargetGUID(GameEntityGUID boundTargetGUID)
	{
		return this.questMarkers.Values.Where((QuestMarker match) => match.BoundTargetGUID == boundTargetGUID).ToArray();
	}

	public IEnumerable<QuestMarker> GetMarkersByQuestGUID(GameEntityGUID questGUID)
	{
		return this.questMarkers.Values.Where((QuestMarker match) => match.QuestGUID == questGUID).ToArray();
	}

	public void Register(QuestMarker questMarker)
	{
		if (questMarker == null)
		{
			throw new ArgumentNullException("questMarker");
		}

		this.questMarkers[questMarker.GUID] = questMarker;
	}

	public bool TryGetMarkerByGUID(GameEntityGUID guid, out QuestMarker questMarker)
	{
		return this.questMarkers.TryGetValue(guid, out questMarker);
	}

	public void Unregister(QuestMarker questMarker)
	{
		if (questMarker != null)
		{
			this.questMarkers.Remove(questMarker.GUID);
		}
	}

	/// <summary>
	/// The empire's quests now hold the target; locking it twice keeps one lock.
	/// </summary>
	public void LockQuestTarget(QuestTarget questTarget, Empire empire)
	{
		if (questTarget == null || empire == null)
		{
			return;
		}

		List<QuestTarget> targets;
		if (!this.lockedQuestTargets.TryGetValue(empire.Index, out targets))
		{
			targets = new List<QuestTarget>();
			this.lockedQuestTargets.Add(empire.Index, targets);
		}

		if (!targets.Any((QuestTarget match) => match.Equals(questTarget)))
		{
			targets.Add(questTarget);
		}
	}

	public void UnlockQuestTarget(QuestTarget questTarget, Empire empire)
	{
		List<QuestTarget> targets;
		if (questTarget != null && empire != null && this.lockedQuestTargets.TryGetValue(empire.Index, out targets))
		{
			targets.RemoveAll((QuestTarget match) => match.Equals(questTarget));
		}
	}

	#endregion

	#region Instructions

	/// <summary>
	/// Applies the behaviour's pending instructions to its quest, in order, and posts them to the
	/// clients; a quest they complete or fail is closed.
	/// </summary>
	public void SendPendingInstructions(QuestBehaviour questBehaviour)
	{
		if (questBehaviour == null || questBehaviour.Quest == null || questBehaviour.PendingInstructions.Count == 0)
		{
			return;
		}

		Quest quest = questBehaviour.Quest;
		QuestInstruction[] questInstructions = questBehaviour.PendingInstructions.ToArray();
		foreach (QuestInstruction questInstruction in questInstructions)
		{
			if (!questInstruction.Execute(quest))
			{
				Diagnostics.LogWarning("[Quest] Instruction {0} was not applied to quest '{1}'.", questInstruction.GetType().Name, quest.Name);
			}
		}

		if (questBehaviour.Initiator != null && questBehaviour.Initiator.PlayerControllers.Server != null)
		{
			questBehaviour.Initiator.PlayerControllers.Server.PostOrder(new OrderUpdateQuest(quest, questInstructions));
		}

		if (quest.QuestState == QuestState.Completed || quest.QuestState == QuestState.Failed)
		{
			this.EndQuest(questBehaviour, quest.QuestState);
		}
	}

	#endregion

	#region IQuestRepositoryService

	public IEnumerable<Quest> AsEnumerable(int empireIndex)
	{
		return this.quests.Values.Where((Quest match) => (match.EmpireBits & (1 << empireIndex)) != 0).ToArray();
	}

	public bool Contains(GameEntityGUID guid)
	{
		return this.quests.ContainsKey(guid);
	}

	public Empire GetEmpireForQuest(GameEntityGUID questGuid)
	{
		QuestBehaviour questBehaviour;
		if (this.questBehaviours.TryGetValue(questGuid, out questBehaviour))
		{
			return questBehaviour.Initiator;
		}

		Quest quest;
		Game game = base.Game;
		if (this.quests.TryGetValue(questGuid, out quest) && game != null && game.Empires != null)
		{
			return game.Empires.FirstOrDefault((Empire match) => match != null && (quest.EmpireBits & match.Bits) != 0);
		}

		return null;
	}

	public QuestBehaviour GetQuestBehaviour(StaticString questName, int empireIndex)
	{
		return this.questBehaviours.Values.FirstOrDefault((QuestBehaviour match) => match.Quest != null && match.Quest.Name == questName && match.Initiator != null && match.Initiator.Index == empireIndex);
	}

	public void Register(Quest quest)
	{
		if (quest == null)
		{
			throw new ArgumentNullException("quest");
		}

		this.quests.Add(quest.GUID, quest);
		this.OnQuestRepositoryChange(QuestRepositoryChangeAction.Add, quest.GUID);
	}

	public bool TryGetValue(GameEntityGUID guid, out Quest gameEntity)
	{
		return this.quests.TryGetValue(guid, out gameEntity);
	}

	public void Unregister(Quest quest)
	{
		if (quest != null)
		{
			this.Unregister(quest.GUID);
		}
	}

	public void Unregister(IGameEntity gameEntity)
	{
		if (gameEntity != null)
		{
			this.Unregister(gameEntity.GUID);
		}
	}

	/// <summary>
	/// Removes the quest and releases its behaviour.
	/// </summary>
	public void Unregister(GameEntityGUID guid)
	{
		QuestBehaviour questBehaviour;
		if (this.questBehaviours.TryGetValue(guid, out questBehaviour))
		{
			this.questBehaviours.Remove(guid);
			questBehaviour.OnUnregister();
			questBehaviour.Release();
		}

		if (this.quests.Remove(guid))
		{
			this.OnQuestRepositoryChange(QuestRepositoryChangeAction.Remove, guid);
		}
	}

	public IEnumerator<Quest> GetEnumerator()
	{
		return this.quests.Values.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.GetEnumerator();
	}

	IEnumerator<KeyValuePair<ulong, Quest>> IEnumerable<KeyValuePair<ulong, Quest>>.GetEnumerator()
	{
		return this.quests.GetEnumerator();
	}

	#endregion

	protected override void Releasing()
	{
		if (this.eventService != null)
		{
			this.eventService.EventRaise -= this.EventService_EventRaise;
			this.eventService = null;
		}

		foreach (QuestBehaviour questBehaviour in this.questBehaviours.Values)
		{
			questBehaviour.OnUnregister();
			questBehaviour.Release();
		}

		this.questBehaviours.Clear();
		this.quests.Clear();
		this.questMarkers.Clear();
		this.lockedQuestTargets.Clear();
		this.armiesKillRewards.Clear();
		this.armiesKilledRewards.Clear();
		this.worldEffectEnds.Clear();
		this.gameEntityRepositoryService = null;
		this.OnQuestRepositoryChange(QuestRepositoryChangeAction.Clear, 0UL);
		base.Releasing();
	}

	/// <summary>
	/// Runs the behaviour (with the event, if any), applies what it pushed, and closes the quest
	/// when its tree has ended.
	/// </summary>
	private void Execute(QuestBehaviour questBehaviour, params object[] parameters)
	{
		if (questBehaviour.Quest == null || questBehaviour.Quest.QuestState != QuestState.InProgress)
		{
			return;
		}

		Cyrotor.Unity.AI.BehaviourTree.State state = questBehaviour.Execute(parameters);
		this.SendPendingInstructions(questBehaviour);
		questBehaviour.PendingInstructions.Clear();
		if (questBehaviour.Quest == null || questBehaviour.Quest.QuestState != QuestState.InProgress)
		{
			return;
		}

		if (state == Cyrotor.Unity.AI.BehaviourTree.State.Success)
		{
			this.EndQuest(questBehaviour, QuestState.Completed);
		}
		else if (state == Cyrotor.Unity.AI.BehaviourTree.State.Failure)
		{
			this.EndQuest(questBehaviour, QuestState.Failed);
		}
	}

	/// <summary>
	/// Closes the quest its behaviour ended, and tells the clients (OrderCompleteQuest).
	/// </summary>
	private void EndQuest(QuestBehaviour questBehaviour, QuestState questState)
	{
		Quest quest = questBehaviour.Quest;
		Empire empire = questBehaviour.Initiator;
		quest.QuestState = questState;
		if (empire != null && empire.PlayerControllers.Server != null)
		{
			empire.PlayerControllers.Server.PostOrder(new OrderCompleteQuest(quest));
		}

		this.CloseQuest(quest, empire, questState);
	}

	/// <summary>
	/// A quest ends: its state (and that of the step in progress), the turn, the journal of its
	/// empire, the rewards of the steps a completed quest has completed; then it leaves the
	/// repository and the event is raised (other quests may wait for it; a failure names the step
	/// that was in progress, or -1). The server does it as the quest ends; a client whose game is
	/// not the server's does it as it processes the quest's OrderCompleteQuest.
	/// </summary>
	public void CloseQuest(Quest quest, Empire empire, QuestState questState)
	{
		quest.QuestState = questState;
		quest.TurnWhenCompleted = (base.Game != null) ? base.Game.Turn : 0;
		int stepInProgress = -1;
		for (int index = 0; index < quest.StepStates.Length; index++)
		{
			if (quest.StepStates[index] == QuestState.InProgress)
			{
				if (stepInProgress == -1)
				{
					stepInProgress = index;
				}

				quest.StepStates[index] = questState;
			}
		}

		DepartmentOfInternalAffairs agency = (empire != null) ? empire.GetAgency<DepartmentOfInternalAffairs>() : null;
		if (agency != null && agency.QuestJournal != null)
		{
			agency.QuestJournal.Complete(quest);
		}

		if (questState == QuestState.Completed && empire != null)
		{
			this.GiveRewards(quest, empire);
		}

		this.Unregister(quest.GUID);
		if (this.eventService != null && empire != null)
		{
			if (questState == QuestState.Completed)
			{
				this.eventService.Notify(new EventQuestComplete(empire, quest));
			}
			else
			{
				this.eventService.Notify(new EventQuestFailed(empire, quest, stepInProgress));
			}
		}
	}

	/// <summary>
	/// The empire receives the rewards of each step the quest has completed, but those only shown
	/// and, in a global quest, those of a better rank than the empire's.
	/// </summary>
	private void GiveRewards(Quest quest, Empire empire)
	{
		if (quest.QuestRewards == null)
		{
			return;
		}

		foreach (QuestReward questReward in quest.QuestRewards)
		{
			if (questReward == null || questReward.JustForShow || questReward.Droppables == null || questReward.StepNumber < 0 || questReward.StepNumber >= quest.StepStates.Length || quest.StepStates[questReward.StepNumber] != QuestState.Completed)
			{
				continue;
			}

			if (questReward.MinimumRank >= 0 && quest.QuestDefinition.IsGlobal)
			{
				int participants = 0;
				if (this.GetGlobalQuestRank(quest, ref participants, null) > questReward.MinimumRank)
				{
					continue;
				}
			}

			foreach (IDroppable droppable in questReward.Droppables)
			{
				IDroppableWithRewardAllocation allocation = droppable as IDroppableWithRewardAllocation;
				if (allocation != null)
				{
					allocation.AllocateRewardTo(empire);
				}
			}
		}
	}

	private void EventService_EventRaise(object sender, EventRaiseEventArgs e)
	{
		if (e == null || e.RaisedEvent == null)
		{
			return;
		}

		foreach (QuestBehaviour questBehaviour in this.questBehaviours.Values.ToArray())
		{
			this.Execute(questBehaviour, e.RaisedEvent);
		}
	}

	/// <summary>
	/// One variable for each of the definition's: a global one (FromGlobal) is copied from the
	/// empire's global variables, an interpreted one is evaluated on the state's targets, a drop
	/// list one draws from its drop list, any other holds its value in a register.
	/// </summary>
	private List<QuestVariable> CreateQuestVariables(QuestDefinition questDefinition, Empire empire)
	{
		List<QuestVariable> questVariables = new List<QuestVariable>();
		if (questDefinition.Variables == null)
		{
			return questVariables;
		}

		foreach (QuestVariableDefinition variableDefinition in questDefinition.Variables)
		{
			if (variableDefinition == null || string.IsNullOrEmpty(variableDefinition.VarName))
			{
				continue;
			}

			object value;
			if (variableDefinition.FromGlobal)
			{
				QuestVariable globalVariable = this.State.GlobalQuestVariablesCurrentEmpire.FirstOrDefault((QuestVariable match) => match.Name == variableDefinition.VarName);
				value = (globalVariable != null) ? globalVariable.Object : null;
			}
			else if (variableDefinition is QuestInterpretedVariableDefinition)
			{
				value = ((QuestInterpretedVariableDefinition)variableDefinition).Evaluate(this.State.Targets, questVariables);
			}
			else if (variableDefinition is QuestDropListVariableDefinition)
			{
				value = QuestManager.Draw(((QuestDropListVariableDefinition)variableDefinition).DropList, empire);
			}
			else
			{
				value = new QuestRegisterVariable(variableDefinition.Value);
			}

			questVariables.Add(new QuestVariable(variableDefinition.VarName, value));
		}

		return questVariables;
	}

	/// <summary>
	/// The rewards of each step: a reward names its drop list (or a variable holding the drop) and
	/// how many drops it gives; one that only shows a text (LocalizationKey) draws nothing.
	/// </summary>
	private QuestReward[] CreateQuestRewards(QuestDefinition questDefinition, Empire empire, List<QuestVariable> questVariables)
	{
		List<QuestReward> questRewards = new List<QuestReward>();
		if (questDefinition.Steps == null)
		{
			return questRewards.ToArray();
		}

		for (int stepIndex = 0; stepIndex < questDefinition.Steps.Length; stepIndex++)
		{
			QuestRewardDefinition[] rewardDefinitions = questDefinition.Steps[stepIndex].QuestRewardDefinitions;
			if (rewardDefinitions == null)
			{
				continue;
			}

			foreach (QuestRewardDefinition rewardDefinition in rewardDefinitions)
			{
				List<IDroppable> droppables = new List<IDroppable>();
				if (!string.IsNullOrEmpty(rewardDefinition.DropVar))
				{
					QuestVariable dropVariable = questVariables.FirstOrDefault((QuestVariable match) => match.Name == rewardDefinition.DropVar);
					if (dropVariable != null && dropVariable.Object is IDroppable)
					{
						droppables.Add((IDroppable)dropVariable.Object);
					}
				}
				else if (!StaticString.IsNullOrEmpty(rewardDefinition.Droplist))
				{
					int picks = Math.Max(1, rewardDefinition.Picks);
					for (int pick = 0; pick < picks; pick++)
					{
						IDroppable droppable = QuestManager.Draw(rewardDefinition.Droplist, empire);
						if (droppable != null)
						{
							droppables.Add(droppable);
						}
					}
				}

				questRewards.Add(new QuestReward(stepIndex, rewardDefinition.Hidden, droppables.ToArray(), rewardDefinition.LocalizationKey, rewardDefinition.JustForShow, rewardDefinition.MinimumRank));
			}
		}

		return questRewards.ToArray();
	}

	private static IDroppable Draw(string droplistName, Empire empire)
	{
		IDatabase<Droplist> database = Databases.GetDatabase<Droplist>(false);
		Droplist droplist;
		if (string.IsNullOrEmpty(droplistName) || database == null || !database.TryGetValue(droplistName, out droplist))
		{
			Diagnostics.LogWarning("[Quest] No drop list named '{0}'.", droplistName);
			return null;
		}

		return Droplist.GetReward(empire, droplist);
	}

	/// <summary>
	/// The quests of the same definition, of every empire: in progress here, or finished in the
	/// empires' journals.
	/// </summary>
	private Quest[] GetParticipantQuests(Quest quest)
	{
		Dictionary<ulong, Quest> participants = new Dictionary<ulong, Quest>();
		participants[quest.GUID] = quest;
		foreach (Quest match in this.quests.Values)
		{
			if (match.QuestDefinition == quest.QuestDefinition)
			{
				participants[match.GUID] = match;
			}
		}

		Game game = base.Game;
		if (game != null && game.Empires != null)
		{
			foreach (Empire empire in game.Empires)
			{
				DepartmentOfInternalAffairs agency = (empire != null) ? empire.GetAgency<DepartmentOfInternalAffairs>() : null;
				if (agency == null || agency.QuestJournal == null)
				{
					continue;
				}

				foreach (QuestState questState in new QuestState[] { QuestState.InProgress, QuestState.Completed, QuestState.Failed })
				{
					foreach (Quest match in agency.QuestJournal.Read(questState))
					{
						if (match.QuestDefinition == quest.QuestDefinition)
						{
							participants[match.GUID] = match;
						}
					}
				}
			}
		}

		return participants.Values.ToArray();
	}

	/// <summary>
	/// What the quest is ranked on, the first value first: completed (the earlier, the higher),
	/// completed steps, then the step's progression.
	/// </summary>
	private float[] GetRankScore(Quest quest, string questStepName)
	{
		float completed = (quest.QuestState == QuestState.Completed) ? int.MaxValue / 2 - quest.TurnWhenCompleted : 0f;
		float completedSteps = quest.StepStates.Count((QuestState match) => match == QuestState.Completed);
		float progression = 0f;
		if (!string.IsNullOrEmpty(questStepName))
		{
			StaticString personnalStepName = new StaticString(questStepName + Quest.PersonnalProgressStepSuffix);
			QuestRegisterVariable personnal;
			progression = quest.QuestVariables.TryGetValue(personnalStepName, out personnal) ? personnal.Value : quest.GetStepProgressionValueByName(questStepName);
		}
		else if (quest.QuestDefinition != null && quest.QuestDefinition.Steps != null && quest.QuestDefinition.Steps.Length > 0)
		{
			progression = quest.GetCurrentProgression(false);
		}

		return new float[] { completed, completedSteps, progression };
	}

	private void OnQuestRepositoryChange(QuestRepositoryChangeAction action, ulong questGUID)
	{
		if (this.QuestRepositoryChange != null)
		{
			this.QuestRepositoryChange(this, new QuestRepositoryChangeEventArgs(action, questGUID));
		}
	}
}
