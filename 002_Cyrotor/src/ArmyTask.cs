using Cyrotor;

/// <summary>
/// Base for a job an army can take on; each subclass decides validity through CheckValidity.
/// </summary>
public abstract class ArmyTask
{
    /// <summary>
    /// The state an individual task can be in, either in validity or in execution
    /// </summary>
    public enum TaskState
    {
        None,       // uninitialised
        Valid,      // whether the task is valid to be taken on
        Ongoing,    // the task is being executed
        Succeed,    // the task completed successfuly
        Cancelled,   // the task got cancelled
        Failed      // the task failed
    }

    public GameEntityGUID TargetGuid { get; set; }          // id of the target
    /// <summary>
    /// Starts as None, the enum's zero value, until set.
    /// </summary>
    public TaskState State { get; set; }
    public Empire Owner { get; set; }                       // the army task holder
    public ArmyWithTask AssignedArmy { get; set; }          // the assigned army
    public HeuristicValue CurrentAssignationFitness { get; set; }
    public HeuristicValue EstimatedTurnEnd { get; set; }
    public float InvestedTime { get; set; }
    public ArmyBehavior Behavior { get; set; }

    /// <summary>
    /// checks if the task is valid
    /// </summary>
    public abstract bool CheckValidity();

    /// <summary>
    /// Defaults to the runtime type name, so subclasses show under their own name.
    /// </summary>
    public virtual string GetDebugTitle()
    {
        return this.GetType().Name;
    }
}
