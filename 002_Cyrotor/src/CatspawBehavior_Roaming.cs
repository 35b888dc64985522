/*
 * Gives the army a tree made of one wait action, so it spends every turn waiting and does nothing
 * else.
 */
using Cyrotor.Unity.AI.SimpleBehaviorTree;
public class CatspawBehavior_Roaming : CatspawBehavior
{
    public override string BehaviorName
    {
        get
        {
            return "CatspawRoaming";
        }
    }
    protected override BehaviorNode<CatspawArmy> InitializeRoot()
    {
        Action<CatspawArmy> action = new Action<CatspawArmy>(WaitForNextTurn);
        return action;
    }
}
