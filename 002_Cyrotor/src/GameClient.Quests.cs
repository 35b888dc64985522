using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Each client's processing of the quest orders and of the interactions with points of interest.
/// The server's quest manager runs the quests on the game it shares with the host's client: a
/// client whose game is another one (a client of another computer) applies the begun, updated and
/// ended quests to its own; every client tells its player of the quests' updates and steps.
/// </summary>
[OrderProcessor(typeof(OrderBeginQuest), "BeginQuest")]
[OrderProcessor(typeof(OrderUpdateQuest), "UpdateQuest")]
[OrderProcessor(typeof(OrderCompleteQuest), "CompleteQuest")]
[OrderProcessor(typeof(OrderQuestWorldEffect), "QuestWorldEffect")]
[OrderProcessor(typeof(OrderLockInteraction), "LockInteraction")]
[OrderProcessor(typeof(OrderInteractWith), "InteractWith")]
public partial class GameClient
{
	/// <summary>
	/// Whether this client plays on the game the server runs (the host's client).
	/// </summary>
	private bool SharesTheServerGame
	{
		get
		{
			GameServer gameServer = (this.Session != null) ? this.Session.GameServer as GameServer : null;
			return gameServer != null && gameServer.Game == this.Game;
		}
	}

	private IEnumerator BeginQuestProcessor(OrderBeginQuest order)
	{
		QuestManager questManager = this.GetQuestManager();
		QuestDefinition questDefinition;
		IDatabase<QuestDefinition> database = Databases.GetDatabase<QuestDefinition>(false);
		if (this.SharesTheServerGame || questManager == null || questManager.FindQuest(order.QuestGUID) != null || database == null || !database.TryGetValue(order.QuestDefinition, out questDefinition))
		{
			yield break;
		}
		global::Empire empire = this.Game.Empires[order.EmpireIndex];
		Quest quest = new Quest(order.QuestGUID, questDefinition, order.QuestRewards, order.QuestGiverGUID);
		quest.EmpireBits = empire.Bits;
		quest.QuestState = QuestState.InProgress;
		quest.TurnWhenStarted = this.Game.Turn;
		questManager.BeginQuest(quest, empire);
	}

	/// <summary>
	/// The quest takes the instructions (unless the server gave them to this game already); the
	/// player is told of the update, and of the step that has begun.
	/// </summary>
	private IEnumerator UpdateQuestProcessor(OrderUpdateQuest order)
	{
		QuestManager questManager = this.GetQuestManager();
		Quest quest = (questManager != null) ? questManager.FindQuest(order.QuestGUID) : null;
		global::Empire empire = (quest != null) ? this.Game.Empires.FirstOrDefault((global::Empire match) => (quest.EmpireBits & match.Bits) != 0) : null;
		if (empire == null)
		{
			yield break;
		}
		if (!this.SharesTheServerGame)
		{
			foreach (QuestInstruction questInstruction in order.QuestInstructions)
			{
				questInstruction.Execute(quest);
			}
		}
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService == null)
		{
			yield break;
		}
		eventService.Notify(new EventQuestUpdated(empire, quest));
		foreach (QuestInstruction_UpdateStep updateStep in order.QuestInstructions.OfType<QuestInstruction_UpdateStep>())
		{
			if (updateStep.State == QuestState.InProgress)
			{
				int lastCompletedStep = -1;
				for (int index = 0; index < updateStep.StepNumber && index < quest.StepStates.Length; index++)
				{
					if (quest.StepStates[index] == QuestState.Completed)
					{
						lastCompletedStep = index;
					}
				}
				eventService.Notify(new EventQuestStepChanged(empire, quest, lastCompletedStep, updateStep.StepNumber));
			}
		}
	}

	private IEnumerator CompleteQuestProcessor(OrderCompleteQuest order)
	{
		QuestManager questManager = this.GetQuestManager();
		Quest quest = (questManager != null) ? questManager.FindQuest(order.QuestGUID) : null;
		if (this.SharesTheServerGame || quest == null || quest.QuestState != QuestState.InProgress)
		{
			yield break;
		}
		global::Empire empire = this.Game.Empires.FirstOrDefault((global::Empire match) => (quest.EmpireBits & match.Bits) != 0);
		questManager.CloseQuest(quest, empire, order.QuestState);
	}

	/// <summary>
	/// The effect (a simulation descriptor) is given to the empire of the order, or to every major
	/// empire, or taken from them; each is told, unless the effect is silent.
	/// </summary>
	private IEnumerator QuestWorldEffectProcessor(OrderQuestWorldEffect order)
	{
		SimulationDescriptor descriptor;
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		if (database == null || !database.TryGetValue(order.WorldEffectName, out descriptor))
		{
			yield break;
		}
		IEventService eventService = Services.GetService<IEventService>();
		foreach (global::Empire empire in this.Game.Empires.Where((global::Empire match) => (order.EmpireIndex < 0) ? match is MajorEmpire : match.Index == order.EmpireIndex))
		{
			if (order.AddEffect)
			{
				empire.AddDescriptor(descriptor, false);
			}
			else
			{
				empire.RemoveDescriptor(descriptor);
			}
			empire.Refresh(false);
			if (eventService != null)
			{
				eventService.Notify(new EventQuestGlobalEvent(empire, order.WorldEffectName, order.AddEffect, order.EmpireIndex, order.Silent));
			}
		}
	}

	/// <summary>
	/// Each target's interaction of that name is locked (or unlocked once more) for the empire.
	/// </summary>
	private IEnumerator LockInteractionProcessor(OrderLockInteraction order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = this.Game.GetService<IGameEntityRepositoryService>();
		foreach (ulong guid in order.TargetsGUID)
		{
			IGameEntity gameEntity;
			PointOfInterest pointOfInterest = (gameEntityRepositoryService != null && gameEntityRepositoryService.TryGetValue((GameEntityGUID)guid, out gameEntity)) ? gameEntity as PointOfInterest : null;
			if (pointOfInterest == null)
			{
				continue;
			}
			if (order.ShouldLock)
			{
				pointOfInterest.Interaction.AddInteractionLock(order.EmpireIndex, order.InteractionName);
			}
			else
			{
				pointOfInterest.Interaction.RemoveInteractionLock(order.EmpireIndex, order.InteractionName);
			}
		}
		yield break;
	}

	/// <summary>
	/// The army spends the action points, the point of interest keeps that the empire interacted
	/// with it, and the interaction is told (to the quests waiting for it, with the marker the
	/// empire's quests put on the target, and to the army's action).
	/// </summary>
	private IEnumerator InteractWithProcessor(OrderInteractWith order)
	{
		global::Empire empire = this.Game.Empires[order.EmpireIndex];
		DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
		Army army = (departmentOfDefense != null) ? departmentOfDefense.GetArmy(order.InstigatorGUID) : null;
		IGameEntityRepositoryService gameEntityRepositoryService = this.Game.GetService<IGameEntityRepositoryService>();
		IGameEntity gameEntity;
		PointOfInterest pointOfInterest = (gameEntityRepositoryService != null && gameEntityRepositoryService.TryGetValue(order.TargetGUID, out gameEntity)) ? gameEntity as PointOfInterest : null;
		if (army == null || pointOfInterest == null)
		{
			yield break;
		}
		if (order.NumberOfActionPointsToSpend > 0f)
		{
			ArmyAction.SpendSomeNumberOfActionPoints(army, order.NumberOfActionPointsToSpend);
		}
		pointOfInterest.Interaction.Bits |= empire.Bits;
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService == null)
		{
			yield break;
		}
		QuestManager questManager = this.GetQuestManager();
		QuestMarker questMarker = null;
		if (questManager != null)
		{
			foreach (QuestMarker marker in questManager.GetMarkersByBoundTargetGUID(pointOfInterest.GUID))
			{
				Quest quest = questManager.FindQuest(marker.QuestGUID);
				if (quest != null && (quest.EmpireBits & empire.Bits) != 0)
				{
					questMarker = marker;
					break;
				}
			}
		}
		eventService.Notify(new EventInteractWith(empire, army, pointOfInterest, questMarker, order.InteractionName));
		eventService.Notify(new EventInteractionSucceeded(army.GUID, new IDroppable[0], EventInteractionSucceeded.Name));
	}

	private QuestManager GetQuestManager()
	{
		return (this.Game != null) ? this.Game.GetService<IQuestManagementService>() as QuestManager : null;
	}
}
