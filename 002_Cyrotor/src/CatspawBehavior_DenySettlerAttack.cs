/*
 * Builds the decision tree for a catspaw army that goes after a secondary target and, failing
 * that, roams away from the main target. Each condition and action wraps a method inherited from
 * CatspawBehavior. A selector returns on the first child that succeeds, and a sequence stops on
 * the first child that fails. In each branch, the check-or-choose selector comes ahead of that
 * branch's path and order nodes.
 */
using Cyrotor.Unity.AI.SimpleBehaviorTree;
public class CatspawBehavior_DenySettlerAttack : CatspawBehavior
{
    public override string BehaviorName
    {
        get
        {
            return "Deny settler attack";
        }
    }
    /// <summary>
    /// The same node instances are shared across branches: hasMovementLeft appears three times and
    /// waitForNextTurn twice, so one wrapper serves every movement check and every wait.
    /// </summary>
    protected override BehaviorNode<CatspawArmy> InitializeRoot()
    {
        Condition<CatspawArmy> isCloseEnoughToAttackSecondary = new Condition<CatspawArmy>(IsCloseEnoughToAttackSecondary);
        Condition<CatspawArmy> hasEnoughActionPoint = new Condition<CatspawArmy>(HasEnoughActionPoint);
        Condition<CatspawArmy> hasMovementLeft = new Condition<CatspawArmy>(HasMovementLeft);
        Condition<CatspawArmy> isSecondaryValid = new Condition<CatspawArmy>(IsSecondaryValid);
        Condition<CatspawArmy> isRoamingValid = new Condition<CatspawArmy>(IsRoamingValid);
        Action<CatspawArmy> waitForNextTurn = new Action<CatspawArmy>(WaitForNextTurn);
        Action<CatspawArmy> computePathToSecondary = new Action<CatspawArmy>(ComputePathToSecondary);
        Action<CatspawArmy> computePathToRoaming = new Action<CatspawArmy>(ComputePathToRoaming);
        Action<CatspawArmy> chooseSecondaryAttackableTarget = new Action<CatspawArmy>(ChooseSecondaryAttackableTarget);
        Action<CatspawArmy> choosePositionAwayFromMain = new Action<CatspawArmy>(ChoosePositionAwayFromMain);
        OrderAction<CatspawArmy> attackSecondary = new OrderAction<CatspawArmy>(AttackSecondary);
        OrderAction<CatspawArmy> moveSecondary = new OrderAction<CatspawArmy>(MoveSecondary);
        OrderAction<CatspawArmy> moveRoaming = new OrderAction<CatspawArmy>(MoveRoaming);
        // Keeps the current secondary target while it is still valid and otherwise tries to pick a
        // new one. If neither works, the whole secondary branch fails and the root falls through
        // to roaming.
        Selector<CatspawArmy> ensureSecondaryTarget = new Selector<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            isSecondaryValid,
            chooseSecondaryAttackableTarget
        });
        Sequence<CatspawArmy> attackIfEnoughActionPoints = new Sequence<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            hasEnoughActionPoint,
            attackSecondary
        });
        // When the army is in range but short of action points, it waits instead of failing. That
        // success stops the tree from moving or roaming away from a target it can already reach.
        Selector<CatspawArmy> attackOrWait = new Selector<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            attackIfEnoughActionPoints,
            waitForNextTurn
        });
        Sequence<CatspawArmy> attackWhenInRange = new Sequence<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            isCloseEnoughToAttackSecondary,
            attackOrWait
        });
        // Reached only when the target is out of range. With no movement left this fails, then the
        // secondary branch fails, and roaming is tried next, which also stops at its own movement
        // check.
        Sequence<CatspawArmy> moveTowardSecondary = new Sequence<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            hasMovementLeft,
            computePathToSecondary,
            moveSecondary
        });
        Selector<CatspawArmy> attackOrApproach = new Selector<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            attackWhenInRange,
            moveTowardSecondary
        });
        Sequence<CatspawArmy> secondaryTargetBranch = new Sequence<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            ensureSecondaryTarget,
            attackOrApproach
        });
        Selector<CatspawArmy> ensureRoamingPosition = new Selector<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            isRoamingValid,
            choosePositionAwayFromMain
        });
        // Checking movement first means no roaming position is chosen and no path is computed for
        // an army that cannot move this turn.
        Sequence<CatspawArmy> roamingBranch = new Sequence<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            hasMovementLeft,
            ensureRoamingPosition,
            computePathToRoaming,
            moveRoaming
        });
        // Attacking comes before roaming. While movement is left, this selector stops at hasMovementLeft, so
        // the final wait runs only once movement is spent.
        return new Selector<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            secondaryTargetBranch,
            roamingBranch,
            hasMovementLeft,
            waitForNextTurn
        });
    }
}
