using Cyrotor.Unity.AI.SimpleBehaviorTree;
/// <summary>
/// Tree for armies sent against a settler. It attacks a nearby secondary target first. Failing
/// that, it roams to a position chosen away from the main target.
/// </summary>
public class CatspawBehavior_DenySettlerAttack : CatspawBehavior
{
    public override string BehaviorName
    {
        get
        {
            return "Deny settler attack";
        }
    }
    protected override BehaviorNode<CatspawArmy> InitializeRoot()
    {
        Condition<CatspawArmy> cond = new Condition<CatspawArmy>(IsCloseEnoughToAttackSecondary);
        Condition<CatspawArmy> cond2 = new Condition<CatspawArmy>(HasEnoughActionPoint);
        Condition<CatspawArmy> cond3 = new Condition<CatspawArmy>(HasMovementLeft);
        Condition<CatspawArmy> cond4 = new Condition<CatspawArmy>(IsSecondaryValid);
        Condition<CatspawArmy> cond5 = new Condition<CatspawArmy>(IsRoamingValid);
        Action<CatspawArmy> action = new Action<CatspawArmy>(WaitForNextTurn);
        Action<CatspawArmy> node = new Action<CatspawArmy>(ComputePathToSecondary);
        Action<CatspawArmy> move = new Action<CatspawArmy>(ComputePathToRoaming);
        Action<CatspawArmy> action2 = new Action<CatspawArmy>(ChooseSecondaryAttackableTarget);
        Action<CatspawArmy> action3 = new Action<CatspawArmy>(ChoosePositionAwayFromMain);
        OrderAction<CatspawArmy> orderAction = new OrderAction<CatspawArmy>(AttackSecondary);
        OrderAction<CatspawArmy> orderAction2 = new OrderAction<CatspawArmy>(MoveSecondary);
        OrderAction<CatspawArmy> orderAction3 = new OrderAction<CatspawArmy>(MoveRoaming);
        // Keeps the current secondary target if it is still valid, or else tries to choose a new
        // one. If both fail, the whole attack branch is skipped.
        Selector<CatspawArmy> node2 = new Selector<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            cond4,
            action2
        });
        Sequence<CatspawArmy> node3 = new Sequence<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            cond2,
            orderAction
        });
        Selector<CatspawArmy> node4 = new Selector<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            node3,
            action
        });
        // Once in range, the army either attacks or waits and never moves closer. Too few action
        // points therefore cost the turn, not a step.
        Sequence<CatspawArmy> node5 = new Sequence<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            cond,
            node4
        });
        Sequence<CatspawArmy> node6 = new Sequence<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            cond3,
            node,
            orderAction2
        });
        Selector<CatspawArmy> node7 = new Selector<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            node5,
            node6
        });
        Sequence<CatspawArmy> node8 = new Sequence<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            node2,
            node7
        });
        Selector<CatspawArmy> node10 = new Selector<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            cond5,
            action3
        });
        Sequence<CatspawArmy> node11 = new Sequence<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            cond3,
            node10,
            move,
            orderAction3
        });
        // Attacking comes before roaming. While movement is left, this selector stops at cond3, so
        // the final wait runs only once movement is spent.
        return new Selector<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            node8,
            node11,
            cond3,
            action
        });
    }
}
