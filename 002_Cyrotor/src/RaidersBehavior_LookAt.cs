/*
 * Behavior tree for raiders on a look-at task: move toward the task's target while it is valid and
 * movement remains, and otherwise wait for the next turn.
 */
using System;
using Cyrotor.Unity.AI.SimpleBehaviorTree;
using Cyrotor.Unity.Game.Movement;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class RaidersBehavior_LookAt : RaidersBehavior
{
    #region Constructors
    public RaidersBehavior_LookAt()
    {
    }
    #endregion

    #region Properties

    public override string BehaviorName
    {
        get { return "RaidersLookAt"; }
    }
    #endregion
    #region Methods
    protected override BehaviorNode<BaseNavyArmy> InitializeRoot()
    {
        Condition<BaseNavyArmy> HasMove = new Condition<BaseNavyArmy>(this.HasMovementLeft);
        Condition<BaseNavyArmy> HasValidRoaming = new Condition<BaseNavyArmy>(this.HasValidLookAtPosition);

        Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy> wait = new Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy>(this.WaitForNextTurn);
        Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy> computeRPath = new Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy>(this.ComputePathToRoamingPosition);
        OrderAction<BaseNavyArmy> move = new OrderAction<BaseNavyArmy>(this.MoveRoaming);
        Sequence<BaseNavyArmy> sMove = new Sequence<BaseNavyArmy>();
        // HasValidRoaming comes first because it also loads the look-at target into
        // RoamingNextPosition, which the path step needs. The target is reloaded from the task on
        // every run, so the path follows the task's current target position.
        sMove.Children = new BehaviorNode<BaseNavyArmy>[] {
            HasValidRoaming,
            HasMove,
            computeRPath,
            move
        };
        // If any step of the move sequence fails, the selector falls back to waiting.
        return new Selector<BaseNavyArmy>
        {
            Children = new BehaviorNode<BaseNavyArmy>[]{ sMove,wait}
        };
    }

    #endregion
}
