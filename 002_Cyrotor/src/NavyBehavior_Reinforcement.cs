/*
 * Builds the tree for a navy army that joins its main target and transfers ships to it. The root
 * order is: ruin search, reinforcement when close enough to the main target, the inherited
 * move-with-opportunity subtree, and then a wait for the next turn.
 */
using Cyrotor;
using System;

public class NavyBehavior_Reinforcement : NavyBehavior
{
	public override string BehaviorName
	{
		get
		{
			return "NavyBehavior_Reinforcement";
		}
	}

	protected override global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy> InitializeRoot()
	{
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Condition<BaseNavyArmy> isCloseEnoughToMain = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Condition<BaseNavyArmy>(IsCloseEnoughToMain);
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Condition<BaseNavyArmy> hasMovementLeft = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Condition<BaseNavyArmy>(HasMovementLeft);
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Condition<BaseNavyArmy> isMainTransfer = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Condition<BaseNavyArmy>(IsMainTransfer);
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy> waitForNextTick = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy>(WaitForNextTick);
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy> waitForNextTurn = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy>(WaitForNextTurn);
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy> optional = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy>(Optional);
		OrderAction<BaseNavyArmy> transferShips = new OrderAction<BaseNavyArmy>(TransferShips);
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy> optionalWait = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy>(new global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy>[]
		{
			optional,
			waitForNextTick
		});
		// isMainTransfer precedes hasMovementLeft, so movement is checked only once the transfer
		// check passes.
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy> transferSequence = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy>(new global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy>[]
		{
			isMainTransfer,
			hasMovementLeft,
			transferShips
		});
		// When the transfer cannot proceed, this selector falls back to optional then
		// waitForNextTick. A close army then pauses for a tick rather than falling through to
		// movement, as long as that pair succeeds.
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Selector<BaseNavyArmy> transferSelector = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Selector<BaseNavyArmy>(new global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy>[]
		{
			transferSequence,
			optionalWait
		});
		// Closeness gates the whole branch. When it fails, neither transfer nor tick wait is tried
		// and MoveMainWithOpportunity takes over.
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy> reinforceSequence = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy>(new global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy>[]
		{
			isCloseEnoughToMain,
			transferSelector
		});
		return new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Selector<BaseNavyArmy>(new global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy>[]
		{
			SearchRuinSequence(),
			reinforceSequence,
			MoveMainWithOpportunity(),
			waitForNextTurn
		});
	}
}
