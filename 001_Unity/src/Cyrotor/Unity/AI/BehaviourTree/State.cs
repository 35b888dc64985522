namespace Cyrotor.Unity.AI.BehaviourTree
{
    /// <summary>
    /// Result of executing a node or a tree. Idle is a tree that has not finished (nothing ran yet,
    /// or it waits for its next execution); Running is a node that must be executed again to finish;
    /// Invalid is a node run in a tree it does not support.
    /// Completed, Failed and Succeed are other names some nodes use for Success and Failure.
    /// </summary>
    public enum State
    {
        Idle,
        Running,
        Success,
        Failure,
        Invalid,
        Completed = Success,
        Succeed = Success,
        Failed = Failure,
    }
}
