using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// The game's quests: it triggers them, keeps their markers and the global quest variables
/// (State), locks the quest targets one quest uses so that another does not take them, and ranks
/// the empires in global quests.
/// </summary>
public interface IQuestManagementService : IService
{
	/// <summary>
	/// The quests' global variables and targets.
	/// </summary>
	QuestManagerState State { get; }

	/// <summary>
	/// Triggers the quest for the empire (when forced, without checking its prerequisites and
	/// chances); returns why it was not triggered, or what happened.
	/// </summary>
	StaticString ForceTrigger(QuestDefinition questDefinition, Empire empire, bool force);

	string GetGlobalProgressionString(Quest quest, StaticString questStepName);

	/// <summary>
	/// The rank of the quest's empire among the participants of a global quest (0 first);
	/// questRankData gets the number of participants ranked. A null step name ranks on the whole
	/// quest.
	/// </summary>
	int GetGlobalQuestRank(Quest quest, ref int questRankData, string questStepName);

	IEnumerable<QuestMarker> GetMarkersByBoundTargetGUID(GameEntityGUID boundTargetGUID);

	IEnumerable<QuestMarker> GetMarkersByQuestGUID(GameEntityGUID questGUID);

	/// <summary>
	/// The global quest variable of that name, of any empire; null when there is none.
	/// </summary>
	QuestVariable GetQuestVariableByName(StaticString variableName);

	/// <summary>
	/// Whether a quest of the empire in progress rewards that droppable.
	/// </summary>
	bool IsDroppableRewaredByQuestsInProgress(Empire empire, IDroppable droppable);

	void LockQuestTarget(QuestTarget questTarget, Empire empire);

	void Register(QuestMarker questMarker);

	/// <summary>
	/// Sends the instructions the quest's behaviour gathered this turn to the clients.
	/// </summary>
	void SendPendingInstructions(QuestBehaviour questBehaviour);

	bool TryGetMarkerByGUID(GameEntityGUID guid, out QuestMarker questMarker);

	void UnlockQuestTarget(QuestTarget questTarget, Empire empire);

	void Unregister(QuestMarker questMarker);
}
