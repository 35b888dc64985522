/*
 * Forces a named quest to start for the empire that initiated the current quest. Initialize only
 * rejects an empty quest name. Execute looks up the quest definition database, the game's quest
 * management service and the definition itself, and returns Failure with a logged error at the
 * first one missing. Otherwise it asks the service to force-trigger the quest.
 */
using Cyrotor;
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Linq;
using UnityEngine;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;

public class QuestBehaviourTreeNode_Action_TriggerQuest : QuestBehaviourTreeNode_Action
{
	public QuestBehaviourTreeNode_Action_TriggerQuest()
	{
	}

	[XmlAttribute]
	public string QuestDefinitionName { get; set; }

	protected override State Execute(QuestBehaviour questBehaviour, params object[] parameters)
	{
		IDatabase<QuestDefinition> database = Databases.GetDatabase<QuestDefinition>(false);
		if (database == null)
		{
			Diagnostics.LogError("Action_TriggerQuest: cannot retrieve QuestDefinition database");
			return State.Failure;
		}

		IGameService gameService = Services.GetService<IGameService>();
		if (gameService == null || gameService.Game == null || !(gameService.Game is Game))
		{
			Diagnostics.LogError("Action_TriggerQuest: cannot retrieve IGameService");
			return State.Failure;
		}

		IQuestManagementService questManager = gameService.Game.Services.GetService<IQuestManagementService>();
		if (questManager == null)
		{
			Diagnostics.LogError("Action_TriggerQuest: cannot retrieve IQuestManagementService");
			return State.Failure;
		}

		QuestDefinition questDefinition;
		// The lookup uses the exact definition name. Nothing is cached between runs, so an unknown
		// name fails on every execution.
		if (!database.TryGetValue(QuestDefinitionName, out questDefinition))
		{
			Diagnostics.LogError("Action_TriggerQuest: cannot find quest '{0}' in QuestDefinition database", QuestDefinitionName);
			return State.Failure;
		}

		// The returned reason is logged only in verbose mode, and Success is returned whatever it
		// says, so a refused trigger does not fail the node.
		string reason = (string)questManager.ForceTrigger(questDefinition, questBehaviour.Initiator, true);

		if (GameManager.Preferences.QuestVerboseMode)
		{
			Diagnostics.Log("Action_TriggerQuest returned '{0}' in quest '{1}' of empire {2}", reason, questBehaviour.Quest.QuestDefinition.Name, questBehaviour.Initiator.Index);
		}

		return State.Success;
	}

	protected override bool Initialize(QuestBehaviour questBehaviour)
	{
		// Null or empty names fail here, before Execute ever searches the database.
		if (string.IsNullOrEmpty(QuestDefinitionName))
		{
			Diagnostics.LogError("Action_TriggerQuest: QuestDefinitionName cannot be empty");
			return false;
		}

		return base.Initialize(questBehaviour);
	}
}
