using System.Linq;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Instruction;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Removes quest markers by pushing, for each one, an update instruction with an empty tag set.
/// </summary>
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
		IGameService service = Services.GetService<IGameService>();
		if (service == null)
		{
			Diagnostics.LogError("Unable to retrieve the game service.");
			return State.Failure;
		}
		IGameEntityRepositoryService service2 = service.Game.Services.GetService<IGameEntityRepositoryService>();
		if (service2 == null)
		{
			Diagnostics.LogError("Unable to retrieve the game entity repository service.");
			return State.Failure;
		}
		IQuestManagementService service3 = service.Game.Services.GetService<IQuestManagementService>();
		if (service3 == null)
		{
			Diagnostics.LogError("Unable to retrieve the quest management service.");
			return State.Failure;
		}
		QuestMarker[] array = null;
		// A marker variable takes precedence. The entity variable is only read when
		// TargetQuestMarkerVarName is empty.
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
			// Unboxing requires the variable object to be exactly a boxed ulong. Any other type
			// throws InvalidCastException.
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
			QuestMarker item;
			if (!service3.TryGetMarkerByGUID(guid, out item))
			{
				// A marker that no longer exists counts as already removed.
				return State.Success;
			}
			array = new QuestMarker[]
			{
				item
			};
		}
		else if (!string.IsNullOrEmpty(this.TargetEntityVarName))
		{
			QuestVariable questVariableByName2 = questBehaviour.GetQuestVariableByName(this.TargetEntityVarName);
			if (questVariableByName2 == null)
			{
				Diagnostics.LogError("Unable to retrieve the TargetEntityVarName '{0}' in quest {1}.", new object[]
				{
					this.TargetEntityVarName,
					questBehaviour.Quest.QuestDefinition.XmlSerializableName
				});
				return State.Failure;
			}
			IGameEntity gameEntity = questVariableByName2.Object as IGameEntity;
			if (gameEntity == null)
			{
				Diagnostics.LogError("TargetEntityVarName ('{0}') is not a game entity in quest {1}.", new object[]
				{
					this.TargetEntityVarName,
					questBehaviour.Quest.QuestDefinition.XmlSerializableName
				});
				return State.Failure;
			}
			// An entity with no bound markers gives an empty array, so the node succeeds without
			// pushing anything.
			array = service3.GetMarkersByBoundTargetGUID(gameEntity.GUID).ToArray<QuestMarker>();
		}
		// Only reached when both variable names are empty.
		if (array == null)
		{
			Diagnostics.LogError("Action_RemoveQuestMarker: could not find any quest markers");
			return State.Failure;
		}
		if (this.OnlyNonInteractible)
		{
			// Keeps only markers that ignore interaction.
			array = (from marker in array
			where marker.IgnoreInteraction
			select marker).ToArray<QuestMarker>();
		}
		QuestMarker[] array2 = array;
		for (int i = 0; i < array2.Length; i++)
		{
			QuestMarker questMarker = array2[i];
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
