/*
 * Builds the decision tree for a catspaw army sent to help destroy a main target, while still
 * handling a secondary target first when one can be found. Condition and action nodes wrap methods
 * inherited from CatspawBehavior. A selector returns on the first child that succeeds, and a
 * sequence stops on the first that fails. The secondary part has the same shape as in the
 * settler-denial behavior, and the main-target part repeats it with its own range check, path and
 * move order.
 */
using Cyrotor.Unity.AI.SimpleBehaviorTree;
public class CatspawBehavior_HelpDestroyMain : CatspawBehavior
{
    public override string BehaviorName
    {
        get
        {
            return "Help destroy main";
        }
    }
    /// <summary>
    /// hasMovementLeft and waitForNextTurn are each built once and placed in several branches, so
    /// one wrapper serves every movement check and every wait.
    /// </summary>
    protected override BehaviorNode<CatspawArmy> InitializeRoot()
    {
        Condition<CatspawArmy> isCloseEnoughToAttackMain = new Condition<CatspawArmy>(IsCloseEnoughToAttackMain);
        Condition<CatspawArmy> isCloseEnoughToAttackSecondary = new Condition<CatspawArmy>(IsCloseEnoughToAttackSecondary);
        Condition<CatspawArmy> hasEnoughActionPoint = new Condition<CatspawArmy>(HasEnoughActionPoint);
        Condition<CatspawArmy> hasMovementLeft = new Condition<CatspawArmy>(HasMovementLeft);
        Condition<CatspawArmy> isSecondaryValid = new Condition<CatspawArmy>(IsSecondaryValid);
        Action<CatspawArmy> waitForNextTurn = new Action<CatspawArmy>(WaitForNextTurn);
        Action<CatspawArmy> computePathToMain = new Action<CatspawArmy>(ComputePathToMain);
        Action<CatspawArmy> computePathToSecondary = new Action<CatspawArmy>(ComputePathToSecondary);
        Action<CatspawArmy> chooseSecondaryAttackableTarget = new Action<CatspawArmy>(ChooseSecondaryAttackableTarget);
        OrderAction<CatspawArmy> attackOrder = new OrderAction<CatspawArmy>(Attack);
        OrderAction<CatspawArmy> moveMainOrder = new OrderAction<CatspawArmy>(MoveMain);
        OrderAction<CatspawArmy> attackSecondary = new OrderAction<CatspawArmy>(AttackSecondary);
        OrderAction<CatspawArmy> moveSecondary = new OrderAction<CatspawArmy>(MoveSecondary);
        // Keeps a still-valid secondary target or picks a new one. When neither works,
        // handleSecondary fails and the root moves on to the main target.
        Selector<CatspawArmy> findSecondary = new Selector<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            isSecondaryValid,
            chooseSecondaryAttackableTarget
        });
        Sequence<CatspawArmy> attackSecondarySequence = new Sequence<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            hasEnoughActionPoint,
            attackSecondary
        });
        // Waiting counts as success here. An army in range of the secondary but without action
        // points holds its place instead of heading for the main target.
        Selector<CatspawArmy> attackSecondaryOrWait = new Selector<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            attackSecondarySequence,
            waitForNextTurn
        });
        Sequence<CatspawArmy> secondaryInRange = new Sequence<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            isCloseEnoughToAttackSecondary,
            attackSecondaryOrWait
        });
        Sequence<CatspawArmy> moveToSecondary = new Sequence<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            hasMovementLeft,
            computePathToSecondary,
            moveSecondary
        });
        Selector<CatspawArmy> attackOrMoveToSecondary = new Selector<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            secondaryInRange,
            moveToSecondary
        });
        // This branch also fails when the secondary is out of range and the army cannot move or
        // get a path to it. That hands control to the main-target branches in the same pass.
        Sequence<CatspawArmy> handleSecondary = new Sequence<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            findSecondary,
            attackOrMoveToSecondary
        });
        // In the root this comes after mainInRange, so pathing toward the main target happens only
        // once attacking it from the current spot is ruled out.
        Sequence<CatspawArmy> moveToMain = new Sequence<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            hasMovementLeft,
            computePathToMain,
            moveMainOrder
        });
        Sequence<CatspawArmy> attackMain = new Sequence<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            hasEnoughActionPoint,
            attackOrder
        });
        Selector<CatspawArmy> attackMainOrWait = new Selector<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            attackMain,
            waitForNextTurn
        });
        // Same in-range rule as for the secondary: lacking action points, the army waits beside
        // the main target rather than moving.
        Sequence<CatspawArmy> mainInRange = new Sequence<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            isCloseEnoughToAttackMain,
            attackMainOrWait
        });
        // Priority is secondary target, then attacking the main target, then moving toward it.
        // While movement is left the selector stops at hasMovementLeft, so the final wait runs only after
        // movement is used up.
        return new Selector<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            handleSecondary,
            mainInRange,
            moveToMain,
            hasMovementLeft,
            waitForNextTurn
        });
    }
}
