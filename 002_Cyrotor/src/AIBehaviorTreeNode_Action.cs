using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;

/// <summary>
/// Base of the AI behaviour tree's action nodes: they run only in an AIBehaviorTree, and hand the
/// typed overloads to their subclasses.
/// </summary>
public abstract class AIBehaviorTreeNode_Action : BehaviourTreeNode
{
	protected AIBehaviorTreeNode_Action()
	{
	}

	public override State Execute(BehaviourTree behaviourTree, params object[] parameters)
	{
		AIBehaviorTree aiBehaviorTree = behaviourTree as AIBehaviorTree;
		if (aiBehaviorTree == null)
		{
			return State.Invalid;
		}

		return this.Execute(aiBehaviorTree, parameters);
	}

	public override bool Initialize(BehaviourTree behaviourTree)
	{
		AIBehaviorTree aiBehaviorTree = behaviourTree as AIBehaviorTree;
		return aiBehaviorTree != null && this.Initialize(aiBehaviorTree);
	}

	protected abstract State Execute(AIBehaviorTree aiBehaviorTree, params object[] parameters);

	protected virtual bool Initialize(AIBehaviorTree aiBehaviorTree)
	{
		return true;
	}

	/// <summary>
	/// The army held by the tree's variable of that name, unless it is missing (SelfMissing) or
	/// locked, by its own flag or by an encounter (TargetLocked); the tree's error code is set.
	/// </summary>
	protected AIArmyMission.AIArmyMissionErrorCode GetArmyUnlessLocked(AIBehaviorTree aiBehaviorTree, string varName, out Army army)
	{
		object variableValue;
		army = null;
		if (aiBehaviorTree.Variables.TryGetValue(varName, out variableValue))
		{
			army = variableValue as Army;
		}

		if (army == null)
		{
			aiBehaviorTree.LogError("${0} not set", new object[]
			{
				varName
			});
			aiBehaviorTree.ErrorCode = (int)AIArmyMission.AIArmyMissionErrorCode.SelfMissing;
			return AIArmyMission.AIArmyMissionErrorCode.SelfMissing;
		}

		if (army.IsLocked || army.IsInEncounter)
		{
			aiBehaviorTree.ErrorCode = (int)AIArmyMission.AIArmyMissionErrorCode.TargetLocked;
			return AIArmyMission.AIArmyMissionErrorCode.TargetLocked;
		}

		return AIArmyMission.AIArmyMissionErrorCode.None;
	}
}
