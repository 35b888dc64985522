/*
 * Builds the default quest army tree, whose branches are tried in order each tick: handle a main
 * target, otherwise roam if movement is left, otherwise wait. Targeting keeps a main target that
 * is still valid, or clears it and picks the closest visible enemy army gathered in the roaming
 * region. Engaging then tries the attack sequence, then moving toward the target when movement is
 * left, then waiting while the target stays valid. Roaming keeps the current roaming position
 * unless it is missing or reached, chooses a new border position otherwise, then paths and moves
 * along that route.
 */
using Cyrotor;
using Cyrotor.Unity.AI.SimpleBehaviorTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;

public class QuestBehavior_Roaming : QuestBehavior
{
    #region ArmyBehavior
    public override string BehaviorName
    {
        get
        {
            return "Quest roaming";
        }
    }

    protected override BehaviorNode<QuestArmy> InitializeRoot()
    {
        Condition<QuestArmy> hasMovementLeftCondition = new Condition<QuestArmy>(HasMovementLeft);
        Condition<QuestArmy> hasValidRoamingPositionCondition = new Condition<QuestArmy>(HasValidRoamingPosition);
        Condition<QuestArmy> hasValidMainTargetCondition = new Condition<QuestArmy>(HasValidMainTarget);
        Condition<QuestArmy> isCloseEnoughExceptionTargetCondition = new Condition<QuestArmy>(IsCloseEnoughToAttackMain);

        Action<QuestArmy> waitAction = new Action<QuestArmy>(WaitForNextTurn);
        Action<QuestArmy> choseRoamingPositionAction = new Action<QuestArmy>(ChooseRoamingPosition);
        Action<QuestArmy> computePathRoamingAction = new Action<QuestArmy>(ComputePathToRoamingPosition);
        Action<QuestArmy> computePathToMainAction = new Action<QuestArmy>(ComputePathToMain);
        Action<QuestArmy> gatherArmiesAroundAction = new Action<QuestArmy>(GatherArmiesAround);
        Action<QuestArmy> choseMainTargetAction = new Action<QuestArmy>(ChooseClosestMainTarget);
        Action<QuestArmy> restMainTargetAction = new Action<QuestArmy>(ResetMainTarget);

        OrderAction<QuestArmy> moveRoamingAction = new OrderAction<QuestArmy>(MoveRoaming);
        OrderAction<QuestArmy> attackAction = new OrderAction<QuestArmy>(Attack);
        OrderAction<QuestArmy> moveMainAction = new OrderAction<QuestArmy>(MoveMain);

        // Keeps a roaming position that is still valid, otherwise chooses a new one. A failed
        // choice ends goSomeWhere before any path is computed.
        Selector<QuestArmy> selector = new Selector<QuestArmy>(new BehaviorNode<QuestArmy>[]
        {
            hasValidRoamingPositionCondition,
            choseRoamingPositionAction
        });
        Sequence<QuestArmy> goSomeWhere = new Sequence<QuestArmy>(new BehaviorNode<QuestArmy>[]
        {
            selector,
            computePathRoamingAction,
            moveRoamingAction
        });
        // The old target is cleared first, so a failed search leaves no stale target behind.
        Sequence<QuestArmy> needTarget = new Sequence<QuestArmy>(new BehaviorNode<QuestArmy>[]
        {
            restMainTargetAction,
            gatherArmiesAroundAction,
            choseMainTargetAction
        });
        Selector<QuestArmy> selectTarget = new Selector<QuestArmy>(new BehaviorNode<QuestArmy>[]
        {
            hasValidMainTargetCondition,
            needTarget
        });
        Sequence<QuestArmy> attackMain = new Sequence<QuestArmy>(new BehaviorNode<QuestArmy>[]
        {
            isCloseEnoughExceptionTargetCondition,
            attackAction
        });
        Sequence<QuestArmy> moveToMain = new Sequence<QuestArmy>(new BehaviorNode<QuestArmy>[]
        { 
            hasMovementLeftCondition,
            computePathToMainAction,
            moveMainAction
        });
        // Reached only when neither attacking nor moving applies; the army waits for the next turn
        // and keeps its target.
        Sequence<QuestArmy> wait = new Sequence<QuestArmy>(new BehaviorNode<QuestArmy>[]
        {
            hasValidMainTargetCondition,
            waitAction
        });
        Selector<QuestArmy> engageTarget = new Selector<QuestArmy>(new BehaviorNode<QuestArmy>[]
        {
            attackMain,
            moveToMain,
            wait
        });
        Sequence<QuestArmy> seaMonsterThere = new Sequence<QuestArmy>(new BehaviorNode<QuestArmy>[]
        {
            selectTarget,
            engageTarget
        });
        Sequence<QuestArmy> normalStuff = new Sequence<QuestArmy>(new BehaviorNode<QuestArmy>[]
        {
            hasMovementLeftCondition,
            goSomeWhere
        });
        // The final waitAction lets the root fall back to waiting when there is no target and no
        // roaming move.
        return new Selector<QuestArmy>(new BehaviorNode<QuestArmy>[]
        {
            seaMonsterThere,
            normalStuff,
            waitAction
        });
    }
    #endregion
}
