/*
 * Builds the tree for a navy army that intercepts its main target. The root order is: ruin search,
 * an attack when already close, a move-and-attack when the target can be reached this turn, the
 * inherited move-with-opportunity subtree, and then a wait for the next turn. One
 * hasEnoughActionPoint instance gates both the close attack and the intercept branch.
 */
using Cyrotor;
using System;

public class NavyBehavior_Interception : NavyBehavior
{
	public override string BehaviorName
	{
		get
		{
			return "NavyInterception";
		}
	}

	protected override global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy> InitializeRoot()
	{
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Condition<BaseNavyArmy> isCloseEnoughToAttackMain = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Condition<BaseNavyArmy>(IsCloseEnoughToAttackMain);
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Condition<BaseNavyArmy> hasEnoughActionPoint = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Condition<BaseNavyArmy>(HasEnoughActionPoint);
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Condition<BaseNavyArmy> canReachTargetThisTurn = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Condition<BaseNavyArmy>(CanReachTargetThisTurn);
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Condition<BaseNavyArmy> hasMovementLeft = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Condition<BaseNavyArmy>(HasMovementLeft);
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy> waitForNextTick = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy>(WaitForNextTick);
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy> waitForNextTurn = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy>(WaitForNextTurn);
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy> optional = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy>(Optional);
		OrderAction<BaseNavyArmy> attack = new OrderAction<BaseNavyArmy>(Attack);
		OrderAction<BaseNavyArmy> gotoAndAttackMain = new OrderAction<BaseNavyArmy>(GotoAndAttackMain);
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy> optionalWait = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy>(new global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy>[]
		{
			optional,
			waitForNextTick
		});
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy> attackSequence = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy>(new global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy>[]
		{
			hasEnoughActionPoint,
			attack
		});
		// When action points fall short, attackSequence fails and this selector falls back to
		// optional then waitForNextTick. A close army then pauses for a tick instead of dropping
		// to later root branches, as long as that pair succeeds.
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Selector<BaseNavyArmy> attackSelector = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Selector<BaseNavyArmy>(new global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy>[]
		{
			attackSequence,
			optionalWait
		});
		// Only isCloseEnoughToAttackMain decides entry to this branch. Once that check passes, the
		// attackSelector result becomes the branch result.
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy> closeAttackSequence = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy>(new global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy>[]
		{
			isCloseEnoughToAttackMain,
			attackSelector
		});
		// The three conditions must pass in this order before gotoAndAttackMain issues its order.
		// A failure in any of them sends the root on to MoveMainWithOpportunity.
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy> interceptSequence = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy>(new global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy>[]
		{
			hasMovementLeft,
			hasEnoughActionPoint,
			canReachTargetThisTurn,
			gotoAndAttackMain
		});
		return new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Selector<BaseNavyArmy>(new global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy>[]
		{
			SearchRuinSequence(),
			closeAttackSequence,
			interceptSequence,
			MoveMainWithOpportunity(),
			waitForNextTurn
		});
	}
}
