/*
 * Removes a world effect by posting an OrderQuestWorldEffect to the server player controller of
 * the quest's initiating empire, taking the effect name either from WorldEffectName or from a
 * string quest variable.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Instruction;
using Cyrotor.Unity.Game.Orders;

public class QuestBehaviourTreeNode_Action_RemoveWorldEffect : QuestBehaviourTreeNode_Action
{
	[XmlAttribute]
	public string WorldEffectName { get; set; }

	[XmlAttribute]
	public string WorldEffectVarName { get; set; }

	protected override State Execute(QuestBehaviour questBehaviour, params object[] parameters)
	{
		// Proceeds for non-global quests, when there is no server controller, or when the
		// initiator is the server's own empire and not AI-controlled; any other case skips the
		// order but still succeeds.
		if (!questBehaviour.Quest.QuestDefinition.IsGlobal || questBehaviour.Initiator.PlayerControllers.Server == null || (questBehaviour.Initiator.PlayerControllers.Server.Empire.Index == questBehaviour.Initiator.Index && !questBehaviour.Initiator.IsControlledByAI))
		{
			if (string.IsNullOrEmpty(this.WorldEffectName) && !string.IsNullOrEmpty(this.WorldEffectVarName))
			{
				string worldEffectName;
				// The resolved name is stored in WorldEffectName, so later runs skip this lookup.
				if (questBehaviour.TryGetQuestVariableValueByName<string>(this.WorldEffectVarName, out worldEffectName))
				{
					this.WorldEffectName = worldEffectName;
				}
				else
				{
					Diagnostics.LogError("Failed to retrieve quest variable {0}", new object[]
					{
						this.WorldEffectVarName
					});
					// Returning Running rather than Failure lets the node be ticked again while
					// the variable is unavailable.
					return State.Running;
				}
			}
			OrderQuestWorldEffect order = new OrderQuestWorldEffect(this.WorldEffectName, false, false, -1, 0);
			if (questBehaviour.Initiator.PlayerControllers.Server != null)
			{
				questBehaviour.Initiator.PlayerControllers.Server.PostOrder(order);
			}
		}
		return State.Success;
	}
}
