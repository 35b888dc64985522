using Cyrotor.Unity.AI.SimpleBehaviorTree;
/// <summary>
/// Tree shared by the fortress and village tasks. Nearby secondary targets come before the main
/// target, which is attacked when in range and approached otherwise.
/// </summary>
public class CatspawBehavior_HelpDestroyMain : CatspawBehavior
{
    public override string BehaviorName
    {
        get
        {
            return "Help destroy main";
        }
    }
    protected override BehaviorNode<CatspawArmy> InitializeRoot()
    {
        Condition<CatspawArmy> cond = new Condition<CatspawArmy>(IsCloseEnoughToAttackMain);
        Condition<CatspawArmy> cond2 = new Condition<CatspawArmy>(IsCloseEnoughToAttackSecondary);
        Condition<CatspawArmy> cond3 = new Condition<CatspawArmy>(HasEnoughActionPoint);
        Condition<CatspawArmy> cond4 = new Condition<CatspawArmy>(HasMovementLeft);
        Condition<CatspawArmy> cond5 = new Condition<CatspawArmy>(IsSecondaryValid);
        Action<CatspawArmy> action = new Action<CatspawArmy>(WaitForNextTurn);
        Action<CatspawArmy> move = new Action<CatspawArmy>(ComputePathToMain);
        Action<CatspawArmy> node = new Action<CatspawArmy>(ComputePathToSecondary);
        Action<CatspawArmy> action2 = new Action<CatspawArmy>(ChooseSecondaryAttackableTarget);
        OrderAction<CatspawArmy> orderAction = new OrderAction<CatspawArmy>(Attack);
        OrderAction<CatspawArmy> orderAction2 = new OrderAction<CatspawArmy>(MoveMain);
        OrderAction<CatspawArmy> orderAction3 = new OrderAction<CatspawArmy>(AttackSecondary);
        OrderAction<CatspawArmy> orderAction4 = new OrderAction<CatspawArmy>(MoveSecondary);
        Selector<CatspawArmy> node2 = new Selector<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            cond5,
            action2
        });
        Sequence<CatspawArmy> node3 = new Sequence<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            cond3,
            orderAction3
        });
        // With too few action points the army waits here instead of falling through to a movement
        // branch.
        Selector<CatspawArmy> node4 = new Selector<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            node3,
            action
        });
        Sequence<CatspawArmy> node5 = new Sequence<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            cond2,
            node4
        });
        Sequence<CatspawArmy> node6 = new Sequence<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            cond4,
            node,
            orderAction4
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
        // Reached only when the secondary branch fails and the main target is not within attack
        // range.
        Sequence<CatspawArmy> node9 = new Sequence<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            cond4,
            move,
            orderAction2
        });
        Sequence<CatspawArmy> node10 = new Sequence<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            cond3,
            orderAction
        });
        Selector<CatspawArmy> node11 = new Selector<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            node10,
            action
        });
        Sequence<CatspawArmy> node12 = new Sequence<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            cond,
            node11
        });
        // Priority is secondary target, then attacking the main target, then moving toward it.
        // While movement is left the selector stops at cond4, so the final wait runs only after
        // movement is used up.
        return new Selector<CatspawArmy>(new BehaviorNode<CatspawArmy>[]
        {
            node8,
            node12,
            node9,
            cond4,
            action
        });
    }
}
