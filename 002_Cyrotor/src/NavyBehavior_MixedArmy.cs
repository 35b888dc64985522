/*
 * Builds a tree whose only active job is splitting the army. If the army is mixed and still has
 * movement, createArmyFromMixedArmy issues its order; otherwise the root falls to waitForNextTurn.
 * No ruin-search or movement subtree is included.
 */
using Cyrotor;
using System;

public class NavyBehavior_MixedArmy : NavyBehavior
{
	public override string BehaviorName
	{
		get
		{
			return "NavyBehavior_MixedArmy";
		}
	}

	protected override global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy> InitializeRoot()
	{
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Condition<BaseNavyArmy> isMixed = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Condition<BaseNavyArmy>(IsMixed);
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Condition<BaseNavyArmy> hasMovementLeft = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Condition<BaseNavyArmy>(HasMovementLeft);
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy> waitForNextTurn = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy>(WaitForNextTurn);
		OrderAction<BaseNavyArmy> createArmyFromMixedArmy = new OrderAction<BaseNavyArmy>(CreateArmyFromMixedArmy);
		// isMixed is checked first, so movement is only tested for mixed armies. If either check
		// fails, the root runs waitForNextTurn.
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy> splitSequence = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy>(new global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy>[]
		{
			isMixed,
			hasMovementLeft,
			createArmyFromMixedArmy
		});
		return new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Selector<BaseNavyArmy>(new global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy>[]
		{
			splitSequence,
			waitForNextTurn
		});
	}
}
