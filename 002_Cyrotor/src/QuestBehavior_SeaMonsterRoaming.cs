/*
 * Builds the sea monster quest tree, which follows the default roaming tree but keeps to water and
 * changes region over time. A target stays valid only while it is in the roaming region, belongs
 * to a non-immune empire and stands on water, and gathered targets are filtered by terrain height
 * before the closest is picked. A region change sits between targeting and roaming: once the army
 * has stayed longer than its objective allows, the entry turn is reset and a neighbouring region
 * of the same kind is chosen, which ends the tick. Roaming positions come from the water-filtered
 * border sampling in ChooseRoamingPosition.
 */
using Cyrotor;
using Cyrotor.Unity.AI.SimpleBehaviorTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;

public class QuestBehavior_SeaMonsterRoaming : QuestBehavior
{
    #region ArmyBehavior
    public override string BehaviorName
    {
        get
        {
            return "Sea monster roaming";
        }
    }

    protected override BehaviorNode<QuestArmy> InitializeRoot()
    {
        Condition<QuestArmy> hasMovementLeftCondition = new Condition<QuestArmy>(HasMovementLeft);
        Condition<QuestArmy> hasValidRoamingPositionCondition = new Condition<QuestArmy>(HasValidRoamingPosition);
        // Every target check in this tree, including the one in the wait branch, uses the sea
        // monster rules.
        Condition<QuestArmy> hasValidMainTargetCondition = new Condition<QuestArmy>(HasValidMainTargetForSeaMonster);
        Condition<QuestArmy> isCloseEnoughExceptionTargetCondition = new Condition<QuestArmy>(IsCloseEnoughToAttackMain);
        Condition<QuestArmy> shouldChangeRegionCondition = new Condition<QuestArmy>(ShouldChangeRegionForSeaMonster);

        Action<QuestArmy> waitAction = new Action<QuestArmy>(WaitForNextTurn);
        Action<QuestArmy> choseRoamingPositionAction = new Action<QuestArmy>(ChooseRoamingPosition);
        Action<QuestArmy> computePathRoamingAction = new Action<QuestArmy>(ComputePathToRoamingPosition);
        Action<QuestArmy> computePathToMainAction = new Action<QuestArmy>(ComputePathToMain);
        Action<QuestArmy> gatherArmiesAroundAction = new Action<QuestArmy>(GatherArmiesAround);
        Action<QuestArmy> filterTargetForSeaMonsterAction = new Action<QuestArmy>(FilterTargetForSeaMonster);
        Action<QuestArmy> choseMainTargetAction = new Action<QuestArmy>(ChooseClosestMainTarget);
        Action<QuestArmy> choseRegionAction = new Action<QuestArmy>(ChooseNewRoamingRegion);
        Action<QuestArmy> resetRoamingTimerAction = new Action<QuestArmy>(ResetRoamingTimer);

        OrderAction<QuestArmy> moveRoamingAction = new OrderAction<QuestArmy>(MoveRoaming);
        OrderAction<QuestArmy> attackAction = new OrderAction<QuestArmy>(Attack);
        OrderAction<QuestArmy> moveMainAction = new OrderAction<QuestArmy>(MoveMain);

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
        // Resetting the timer and choosing the region both always succeed, so whenever the
        // condition holds this branch succeeds and roaming is skipped for that tick.
        Sequence<QuestArmy> isBroken = new Sequence<QuestArmy>(new BehaviorNode<QuestArmy>[]
        {
            shouldChangeRegionCondition,
            resetRoamingTimerAction,
            choseRegionAction
        });
        // Unlike the default tree, this sequence does not clear the old main target.
        // FilterTargetForSeaMonster always succeeds, so a list left empty by the filter makes
        // ChooseClosestMainTarget fail.
        Sequence<QuestArmy> needTarget = new Sequence<QuestArmy>(new BehaviorNode<QuestArmy>[]
        {
            gatherArmiesAroundAction,
            filterTargetForSeaMonsterAction,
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
        Sequence<QuestArmy> wait = new Sequence<QuestArmy>(new BehaviorNode<QuestArmy>[]
        {
            hasValidMainTargetCondition,
            waitAction
        });
        Selector<QuestArmy> mainTargetSelector = new Selector<QuestArmy>(new BehaviorNode<QuestArmy>[]
        {
            attackMain,
            moveToMain,
            wait
        });
        Sequence<QuestArmy> seaMonsterThere = new Sequence<QuestArmy>(new BehaviorNode<QuestArmy>[]
        {
            selectTarget,
            mainTargetSelector
        });
        Sequence<QuestArmy> normalStuff = new Sequence<QuestArmy>(new BehaviorNode<QuestArmy>[]
        {
            hasMovementLeftCondition,
            goSomeWhere
        });
        // Targeting comes before the region change, so a monster with a valid water target keeps
        // engaging it past its time limit.
        return new Selector<QuestArmy>(new BehaviorNode<QuestArmy>[]
        {
            seaMonsterThere,
            isBroken,
            normalStuff,
            waitAction
        });
    }
    #endregion
}
