/*
 * Default behavior tree for raider armies: with movement left, keep or choose a roaming border
 * target, path to it and move; otherwise wait for the next turn.
 */
using System;
using Cyrotor.Unity.AI.SimpleBehaviorTree;
using Cyrotor.Unity.Game.Movement;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class RaidersBehavior_Roaming : RaidersBehavior
{
    #region Constructors
    public RaidersBehavior_Roaming()
    {
    }

    #endregion

    #region Properties
    public override string BehaviorName
    {
        get { return "RaidersRoaming"; }
    }

    #endregion

    #region Methods
    protected override BehaviorNode<BaseNavyArmy> InitializeRoot()
    {
        Condition<BaseNavyArmy> HasMove = new Condition<BaseNavyArmy>(this.HasMovementLeft);
        Condition<BaseNavyArmy> HasValidRoaming = new Condition<BaseNavyArmy>(this.HasValidRoamingPosition);

        Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy> wait = new Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy>(this.WaitForNextTurn);
        Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy> cRoamPos = new Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy>(this.ChooseRoamingPosition);

        Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy> cPath = new Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy>(this.ComputePathToRoamingPosition);
        OrderAction<BaseNavyArmy> move = new OrderAction<BaseNavyArmy>(this.MoveRoaming);

        Selector<BaseNavyArmy> selector = new Selector<BaseNavyArmy>();
        // The current target is kept while it is still valid, and a new one is drawn only
        // otherwise, so an army keeps heading to the same point across turns.
        selector.Children = new BehaviorNode<BaseNavyArmy>[]{
            HasValidRoaming,
            cRoamPos
        };
        Sequence<BaseNavyArmy> cPathSeq = new Sequence<BaseNavyArmy>();
        // A failed path clears the target inside ComputePathToRoamingPosition, so on the next run
        // the selector chooses a target again.
        cPathSeq.Children = new BehaviorNode<BaseNavyArmy>[]{
            selector,
            cPath,
            move
        };
        Sequence<BaseNavyArmy> roaming = new Sequence<BaseNavyArmy>();
        roaming.Children = new BehaviorNode<BaseNavyArmy>[] {
            HasMove,
            cPathSeq
        };
        // When there is no movement left or any roaming step fails, the root selector falls back
        // to waiting.
        return new Selector<BaseNavyArmy>
        {
            Children = new BehaviorNode<BaseNavyArmy>[]{ roaming,wait}
        };
    }

    #endregion
}
