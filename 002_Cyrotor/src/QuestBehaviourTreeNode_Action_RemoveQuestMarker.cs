/*
 * Finds quest markers either directly, by a marker GUID stored in a quest variable, or by the
 * entity they are bound to. It can keep only the non-interactible ones, then pushes a
 * QuestInstruction_UpdateQuestMarker for each onto the quest behaviour. The game, entity
 * repository and quest management services are looked up on every execution. Missing services,
 * missing variables or bad variable contents make the node fail with an error logged.
 */
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Instruction;
using Cyrotor.Unity.Game.Orders;

public class QuestBehaviourTreeNode_Action_RemoveQuestMarker : QuestBehaviourTreeNode_Action
{
	[XmlAttribute]
	public bool OnlyNonInteractible { get; set; }

	[XmlAttribute]
	public string TargetQuestMarkerVarName { get; set; }

	[XmlAttribute]
	public string TargetEntityVarName { get; set; }

	protected override State Execute(QuestBehaviour questBehaviour, params object[] parameters)
	{
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService == null)
		{
			Diagnostics.LogError("Unable to retrieve the game service.");
			return State.Failure;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			Diagnostics.LogError("Unable to retrieve the game entity repository service.");
			return State.Failure;
		}
		IQuestManagementService questManagementService = gameService.Game.Services.GetService<IQuestManagementService>();
		if (questManagementService == null)
		{
			Diagnostics.LogError("Unable to retrieve the quest management service.");
			return State.Failure;
		}
		QuestMarker[] questMarkers = null;
		// TargetQuestMarkerVarName takes precedence; TargetEntityVarName is only read when the
		// marker variable name is null or empty.
		if (!string.IsNullOrEmpty(this.TargetQuestMarkerVarName))
		{
			QuestVariable questVariableByName = questBehaviour.GetQuestVariableByName(this.TargetQuestMarkerVarName);
			if (questVariableByName == null)
			{
				Diagnostics.LogError("Unable to retrieve the TargetQuestMarkerVarName '{0}' in quest {1}.", new object[]
				{
					this.TargetQuestMarkerVarName,
					questBehaviour.Quest.QuestDefinition.XmlSerializableName
				});
				return State.Failure;
			}
			// The variable's object is expected to hold the marker GUID as a ulong, and a zero
			// GUID is rejected as invalid.
			GameEntityGUID guid = (GameEntityGUID)((ulong)questVariableByName.Object);
			if (guid == GameEntityGUID.Zero)
			{
				Diagnostics.LogError("TargetQuestMarkerVarName ('{0}') guid is invalid in quest {1}.", new object[]
				{
					this.TargetQuestMarkerVarName,
					questBehaviour.Quest.QuestDefinition.XmlSerializableName
				});
				return State.Failure;
			}
			QuestMarker targetMarker;
			// A marker that no longer exists counts as success, so running this again after the
			// marker is gone does not fail.
			if (!questManagementService.TryGetMarkerByGUID(guid, out targetMarker))
			{
				return State.Success;
			}
			questMarkers = new QuestMarker[]
			{
				targetMarker
			};
		}
		else if (!string.IsNullOrEmpty(this.TargetEntityVarName))
		{
			QuestVariable questVariableByName = questBehaviour.GetQuestVariableByName(this.TargetEntityVarName);
			if (questVariableByName == null)
			{
				Diagnostics.LogError("Unable to retrieve the TargetEntityVarName '{0}' in quest {1}.", new object[]
				{
					this.TargetEntityVarName,
					questBehaviour.Quest.QuestDefinition.XmlSerializableName
				});
				return State.Failure;
			}
			IGameEntity gameEntity = questVariableByName.Object as IGameEntity;
			if (gameEntity == null)
			{
				Diagnostics.LogError("TargetEntityVarName ('{0}') is not a game entity in quest {1}.", new object[]
				{
					this.TargetEntityVarName,
					questBehaviour.Quest.QuestDefinition.XmlSerializableName
				});
				return State.Failure;
			}
			// An entity with no bound markers yields an empty array, which passes the null check
			// below and simply pushes nothing.
			questMarkers = questManagementService.GetMarkersByBoundTargetGUID(gameEntity.GUID).ToArray<QuestMarker>();
		}
		// Null here means neither variable name was set.
		if (questMarkers == null)
		{
			Diagnostics.LogError("Action_RemoveQuestMarker: could not find any quest markers");
			return State.Failure;
		}
		// Keeps only markers whose IgnoreInteraction is true; with the flag off, every marker
		// found is processed.
		if (this.OnlyNonInteractible)
		{
			questMarkers = (from marker in questMarkers
			where marker.IgnoreInteraction
			select marker).ToArray<QuestMarker>();
		}
		for (int i = 0; i < questMarkers.Length; i++)
		{
			QuestMarker questMarker = questMarkers[i];
			// Each instruction identifies the marker by its GUID and bound target, and carries an
			// empty Tags set and the initiating empire.
			QuestInstruction_UpdateQuestMarker instruction = new QuestInstruction_UpdateQuestMarker
			{
				BoundTargetGUID = questMarker.BoundTargetGUID,
				MarkerGUID = questMarker.GUID,
				Tags = new Tags(),
				Empire = questBehaviour.Initiator
			};
			questBehaviour.Push(instruction);
		}
		return State.Success;
	}
}
