/*
 * Builds the tree for a navy army that closes on its main target and attacks it. The root tries,
 * in order: ruin search, an attack when close enough, the inherited MoveMainWithOpportunity
 * subtree, and a wait for the next turn.
 */
using Cyrotor;
using System;

public class NavyBehavior_Blitz : NavyBehavior
{
	public override string BehaviorName
	{
		get
		{
			return "NavyBehavior_Blitz";
		}
	}

	protected override global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy> InitializeRoot()
	{
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Condition<BaseNavyArmy> isCloseEnoughToAttackMain = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Condition<BaseNavyArmy>(IsCloseEnoughToAttackMain);
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Condition<BaseNavyArmy> isMainTargetUnderBombardment = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Condition<BaseNavyArmy>(IsMainTargetUnderBombardment);
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy> waitForNextTick = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy>(WaitForNextTick);
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy> waitForNextTurn = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy>(WaitForNextTurn);
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy> optional = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy>(Optional);
		OrderAction<BaseNavyArmy> attack = new OrderAction<BaseNavyArmy>(Attack);
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy> optionalWait = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy>(new global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy>[]
		{
			optional,
			waitForNextTick
		});
		// If the main target is already under bombardment, this selector succeeds without issuing
		// a new attack order. Attack runs only when that check fails.
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Selector<BaseNavyArmy> attackSelector = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Selector<BaseNavyArmy>(new global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy>[]
		{
			isMainTargetUnderBombardment,
			attack
		});
		// All three children must succeed for this branch to win. After the attack step, the
		// optional/waitForNextTick pair runs. If that pair fails, the whole branch fails and the
		// root falls through to MoveMainWithOpportunity.
		global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy> attackSequence = new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Sequence<BaseNavyArmy>(new global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy>[]
		{
			isCloseEnoughToAttackMain,
			attackSelector,
			optionalWait
		});
		return new global::Cyrotor.Unity.AI.SimpleBehaviorTree.Selector<BaseNavyArmy>(new global::Cyrotor.Unity.AI.SimpleBehaviorTree.BehaviorNode<BaseNavyArmy>[]
		{
			SearchRuinSequence(),
			attackSequence,
			MoveMainWithOpportunity(),
			waitForNextTurn
		});
	}
}
