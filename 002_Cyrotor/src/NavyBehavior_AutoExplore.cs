/*
 * Builds the behavior tree that steers a navy army in auto-explore mode, returned through the
 * InitializeRoot override of NavyBehavior. The root tries four things in order: the inherited
 * ruin-search subtree, a move toward a secondary target, a move toward a roaming position, and
 * finally a wait for the next turn. Both move branches are gated by one shared hasMovementLeft
 * instance. Each move branch reuses a target it already holds before picking a new one.
 */
using Cyrotor;
using System;

public class NavyBehavior_AutoExplore : NavyBehavior
{
	public override string BehaviorName
	{
		get
		{
			return "Auto explore";
		}
	}

	protected override global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy> InitializeRoot()
	{
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Condition<BaseNavyArmy> hasSecondaryTarget = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Condition<BaseNavyArmy>(HasSecondaryTarget);
		// This single instance is placed in both move branches and again directly under the root,
		// so it can be evaluated up to three times in one pass when earlier branches fail.
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Condition<BaseNavyArmy> hasMovementLeft = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Condition<BaseNavyArmy>(HasMovementLeft);
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Condition<BaseNavyArmy> hasValidRoamingPosition = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Condition<BaseNavyArmy>(HasValidRoamingPosition);
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy> gatherOpportunities = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy>(GatherOpportunities);
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy> selectBestOpportunity = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy>(SelectBestOpportunity);
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy> waitForNextTurn = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy>(WaitForNextTurn);
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy> computePathToSecondary = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy>(ComputePathToSecondary);
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy> chooseRoamingPosition = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy>(ChooseRoamingPosition);
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy> computePathToRoaming = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy>(ComputePathToRoaming);
		OrderAction<BaseNavyArmy> moveSecondary = new OrderAction<BaseNavyArmy>(MoveSecondary);
		OrderAction<BaseNavyArmy> moveToRoaming = new OrderAction<BaseNavyArmy>(MoveToRoaming);
		// When a valid roaming position is already held, this selector stops there and
		// chooseRoamingPosition is skipped.
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Selector<BaseNavyArmy> roamingPositionSelector = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Selector<BaseNavyArmy>(new global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy>[]
		{
			hasValidRoamingPosition,
			chooseRoamingPosition
		});
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy> roamingSequence = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy>(new global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy>[]
		{
			roamingPositionSelector,
			computePathToRoaming,
			moveToRoaming
		});
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy> roamIfMovementLeft = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy>(new global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy>[]
		{
			hasMovementLeft,
			roamingSequence
		});
		// Gathering runs before selection, and if gathering fails the sequence stops without
		// selecting.
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy> opportunitySequence = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy>(new global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy>[]
		{
			gatherOpportunities,
			selectBestOpportunity
		});
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Selector<BaseNavyArmy> secondaryTargetSelector = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Selector<BaseNavyArmy>(new global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy>[]
		{
			hasSecondaryTarget,
			opportunitySequence
		});
		// The path step runs only once a target exists, and the move order is issued only after
		// the path step succeeds.
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy> secondarySequence = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy>(new global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy>[]
		{
			secondaryTargetSelector,
			computePathToSecondary,
			moveSecondary
		});
		// This branch sits ahead of roamIfMovementLeft in the root, so secondary targets outrank
		// roaming. Roaming is tried only when this branch fails, for example when no opportunity
		// is selected.
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy> secondaryIfMovementLeft = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy>(new global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy>[]
		{
			hasMovementLeft,
			secondarySequence
		});
		// The bare hasMovementLeft child means that when movement remains but both move branches
		// failed, the root succeeds here and waitForNextTurn is skipped on that pass.
		return new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Selector<BaseNavyArmy>(new global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy>[]
		{
			SearchRuinSequence(),
			secondaryIfMovementLeft,
			roamIfMovementLeft,
			hasMovementLeft,
			waitForNextTurn
		});
	}
}
