/*
 * A state that is itself a state machine, so it can sit inside another machine. When the outer
 * machine begins it, it begins its current inner state. When it is ended, it clears its inner
 * state so the next Update starts again from the first registered inner state. By default it never
 * asks the outer machine to change state. Its state definition is the definition of its current
 * inner state.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Xml.Serialization;

public abstract class AIStateMachine_StateCompound<TStateDefinition> : AIStateMachine<TStateDefinition>, IXmlSerializable, IAIStateMachine_State<TStateDefinition> where TStateDefinition : IDatatableElement
{
    public abstract Cyrotor.StaticString Name { get; }

    public override void Initialize(AIEntity entity)
    {
        base.Initialize(entity);
    }

    public virtual bool NeedToChangeTheCurrentState(out Cyrotor.StaticString nextStateName)
    {
        nextStateName = Cyrotor.StaticString.Empty;
        return false;
    }

    public virtual void Begin()
    {
        if (this.CurrentState != null)
        {
            this.CurrentState.Begin();
        }
    }

    public virtual void End()
    {
        if (this.CurrentState != null)
        {
            // The setter ends the inner state and clears it, so the next Update restarts from the
            // first registered inner state.
            this.CurrentState = null;
        }
    }

    /// <summary>
    /// Returns the inner current state's definition, or the default value when no inner state is
    /// current.
    /// </summary>
    TStateDefinition IAIStateMachine_State<TStateDefinition>.GetStateDefinition()
    {
        return base.GetStateDefinition();
    }
}
