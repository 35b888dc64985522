/*
 * Builds the tree for a roaming navy army. With movement left, the army first pursues a secondary
 * target. Failing that, it looks after its safety: it waits in place if already safe, or moves to
 * a safe position. The inherited ruin-search subtree outranks both, and waitForNextTurn is the
 * last fallback. Targets already held, whether secondary or safe, are reused before new ones are
 * picked.
 */
using Cyrotor;
using System;

public class NavyBehavior_Roaming : NavyBehavior
{
	public override string BehaviorName
	{
		get
		{
			return "NavyRoaming";
		}
	}

	protected override global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy> InitializeRoot()
	{
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Condition<BaseNavyArmy> hasSecondaryTarget = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Condition<BaseNavyArmy>(HasSecondaryTarget);
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Condition<BaseNavyArmy> hasMovementLeft = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Condition<BaseNavyArmy>(HasMovementLeft);
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Condition<BaseNavyArmy> hasSafeTarget = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Condition<BaseNavyArmy>(HasSafeTarget);
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Condition<BaseNavyArmy> isSafe = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Condition<BaseNavyArmy>(IsSafe);
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy> gatherOpportunities = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy>(GatherOpportunities);
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy> selectBestOpportunity = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy>(SelectBestOpportunity);
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy> waitForNextTurn = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy>(WaitForNextTurn);
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy> computePathToSecondary = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy>(ComputePathToSecondary);
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy> computePathToSafe = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy>(ComputePathToSafe);
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy> selectSafePosition = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy>(SelectSafePosition);
		OrderAction<BaseNavyArmy> moveSecondary = new OrderAction<BaseNavyArmy>(MoveSecondary);
		OrderAction<BaseNavyArmy> moveToSafe = new OrderAction<BaseNavyArmy>(MoveToSafe);
		// A held safe target is reused, and selectSafePosition runs only when hasSafeTarget fails.
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Selector<BaseNavyArmy> safePositionSelector = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Selector<BaseNavyArmy>(new global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy>[]
		{
			hasSafeTarget,
			selectSafePosition
		});
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy> moveToSafeSequence = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy>(new global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy>[]
		{
			safePositionSelector,
			computePathToSafe,
			moveToSafe
		});
		// An army that is already safe waits for the next turn here, so no safe position is
		// selected or moved to.
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy> waitIfSafeSequence = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy>(new global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy>[]
		{
			isSafe,
			waitForNextTurn
		});
		// The wait-if-safe branch comes first, so a safe army waits instead of moving unless the
		// wait itself fails. moveToSafeSequence is tried only in that case or when isSafe fails.
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Selector<BaseNavyArmy> safetySelector = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Selector<BaseNavyArmy>(new global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy>[]
		{
			waitIfSafeSequence,
			moveToSafeSequence
		});
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy> opportunitySequence = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy>(new global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy>[]
		{
			gatherOpportunities,
			selectBestOpportunity
		});
		// Opportunities are gathered and the best one is selected only when no secondary target is
		// already held.
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Selector<BaseNavyArmy> secondaryTargetSelector = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Selector<BaseNavyArmy>(new global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy>[]
		{
			hasSecondaryTarget,
			opportunitySequence
		});
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy> secondarySequence = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy>(new global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy>[]
		{
			secondaryTargetSelector,
			computePathToSecondary,
			moveSecondary
		});
		// Secondary targets take priority over safety. The safety branch is reached only when
		// secondarySequence fails, for example when no opportunity is selected or the path step
		// fails.
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Selector<BaseNavyArmy> roamingSelector = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Selector<BaseNavyArmy>(new global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy>[]
		{
			secondarySequence,
			safetySelector
		});
		// Without movement left, this branch fails and the root falls to waitForNextTurn. That is
		// the same instance also used inside waitIfSafeSequence.
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy> roamIfMovementLeft = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy>(new global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy>[]
		{
			hasMovementLeft,
			roamingSelector
		});
		return new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Selector<BaseNavyArmy>(new global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy>[]
		{
			SearchRuinSequence(),
			roamIfMovementLeft,
			waitForNextTurn
		});
	}
}
