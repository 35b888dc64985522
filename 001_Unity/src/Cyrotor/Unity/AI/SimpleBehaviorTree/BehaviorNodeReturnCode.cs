namespace Cyrotor.Unity.AI.SimpleBehaviorTree
{
    /// <summary>
    /// Result of one tick of a node. Unkown is the state of a node that has not run since its last
    /// reset; IsBusy is an action still waiting for an answer from outside the tree.
    /// </summary>
    public enum BehaviorNodeReturnCode
    {
        Unkown,
        Success,
        Failure,
        Running,
        IsBusy,
    }
}
