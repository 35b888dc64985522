/// <summary>
/// Base for queued battle events acting on a context of type T. Each event starts with
/// NeedExecution true, subclasses do their work in Execute and report completion through
/// IsFinished, and Clean does nothing by default.
/// </summary>
public abstract class WorldBattleEvent<T> where T : IWorldBattleEventCompliant
{
    public int BitField { get; set; }
    public T Context { get; private set; }
    public bool NeedExecution { get; set; }

    public abstract bool IsFinished { get; }

    public WorldBattleEvent(T context)
    {
        this.NeedExecution = true;
        this.Context = context;
    }

    public abstract void Execute();

    public virtual void Clean()
    {
    }

    public override string ToString()
    {
        return base.GetType().ToString() + " ";
    }
}
