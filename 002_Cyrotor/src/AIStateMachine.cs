/*
 * Runs a list of states that subclasses register in FillStateList, with at most one state current
 * at a time. Each Update starts the first registered state if none is current, follows any chain
 * of requested state changes, and then updates the current state. Assigning CurrentState ends the
 * old state and begins the new one. Initialize must run before Update so that the state list is
 * filled and each state is initialized. Only the current state's name and content are saved; on
 * load they are matched against the registered states by name.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public abstract class AIStateMachine<TStateDefinition> : IXmlSerializable where TStateDefinition : IDatatableElement
{
    #region Private properties
    /// <summary>
    /// Assigning directly to this field, as ReadXml does, skips the End and Begin calls that the
    /// property setter makes.
    /// </summary>
    private IAIStateMachine_State<TStateDefinition> currentState;

    /// <summary>
    /// Scratch list of state names visited during one validity check; it stops transition loops.
    /// </summary>
    private List<StaticString> alreadyTriedPlan = new List<StaticString>();

    private List<IAIStateMachine_State<TStateDefinition>> states = new List<IAIStateMachine_State<TStateDefinition>>();
    #endregion

    /// <summary>
    /// The setter ends the previous state before storing the new one and begins the new state
    /// afterwards. Assigning null therefore just ends the current state.
    /// </summary>
    public IAIStateMachine_State<TStateDefinition> CurrentState
    {
        get
        {
            return this.currentState;
        }
        set
        {
            if (this.currentState != null)
            {
                this.currentState.End();
            }
            this.currentState = value;
            if (this.currentState != null)
            {
                this.currentState.Begin();
            }
        }
    }

    protected abstract void FillStateList();

    public virtual void Initialize(AIEntity entity)
    {
        this.FillStateList();
        this.InitializePlanList(entity);
    }

    /// <summary>
    /// At least one state must be registered; with none, indexing states[0] throws.
    /// </summary>
    public virtual void Update()
    {
        if (this.CurrentState == null)
        {
            this.CurrentState = this.states[0];
        }
        this.VerifyCurrentStateValidity();
        if (this.CurrentState != null)
        {
            this.CurrentState.Update();
        }
    }

    /// <summary>
    /// Returns the default value of TStateDefinition when no state is current.
    /// </summary>
    public TStateDefinition GetStateDefinition()
    {
        if (this.CurrentState != null)
        {
            return this.CurrentState.GetStateDefinition();
        }
        return default(TStateDefinition);
    }

    public IAIStateMachine_State<TStateDefinition> FindStateByName(StaticString name)
    {
        for (int i = 0; i < this.states.Count; i++)
        {
            if (this.states[i].Name == name)
            {
                return this.states[i];
            }
        }
        return null;
    }

    /// <summary>
    /// The current state is restored without calling Begin. If the saved name matches no registered
    /// state, the CurrentState element is skipped unread.
    /// </summary>
    public virtual void ReadXml(XmlReader reader)
    {
        string currentStateName = reader.GetAttribute("CurrentStateName");
        reader.ReadStartElement();
        for (int i = 0; i < this.states.Count; i++)
        {
            if (this.states[i].Name == currentStateName)
            {
                this.currentState = this.states[i];
                reader.ReadElementSerializable<IAIStateMachine_State<TStateDefinition>>("CurrentState", ref this.currentState);
                break;
            }
        }
        if (this.currentState == null && reader.IsStartElement("CurrentState"))
        {
            reader.Skip();
        }
    }

    public virtual void WriteXml(XmlWriter writer)
    {
        if (this.currentState != null)
        {
            // The name goes out as an attribute on the enclosing element, because ReadXml reads it
            // before stepping inside.
            writer.WriteAttributeString<StaticString>("CurrentStateName", this.currentState.Name);
            IAIStateMachine_State<TStateDefinition> state = this.currentState;
            writer.WriteElementSerializable<IAIStateMachine_State<TStateDefinition>>("CurrentState", ref state);
        }
    }

    /// <summary>
    /// Ends the current state through the setter and then releases each registered state.
    /// </summary>
    public virtual void Release()
    {
        this.CurrentState = null;
        if (this.states != null)
        {
            for (int i = 0; i < this.states.Count; i++)
            {
                this.states[i].Release();
            }
        }
    }

    protected void RegisterState(IAIStateMachine_State<TStateDefinition> state)
    {
        this.states.Add(state);
    }

    /// <summary>
    /// Follows the chain of requested next states until one asks to stay, a name is unknown, or a
    /// name repeats. For example, if A asks for B, B for C, and C for A, the loop stops at A, which
    /// is already current, so nothing changes. If A asks for B and B asks to stay, B becomes
    /// current. An unknown name leaves the current state in place.
    /// </summary>
    protected virtual void VerifyCurrentStateValidity()
    {
        this.alreadyTriedPlan.Clear();
        this.alreadyTriedPlan.Add(this.CurrentState.Name);
        StaticString staticString;
        if (this.CurrentState.NeedToChangeTheCurrentState(out staticString))
        {
            IAIStateMachine_State<TStateDefinition> iaistateMachine_State = null;
            do
            {
                iaistateMachine_State = this.FindStateByName(staticString);
                if (iaistateMachine_State == null)
                {
                    break;
                }
                if (this.alreadyTriedPlan.Contains(staticString))
                {
                    break;
                }
                this.alreadyTriedPlan.Add(staticString);
            }
            while (iaistateMachine_State.NeedToChangeTheCurrentState(out staticString));
            if (iaistateMachine_State != null && this.CurrentState.Name != iaistateMachine_State.Name)
            {
                this.CurrentState = iaistateMachine_State;
            }
        }
    }

    private void InitializePlanList(AIEntity entity)
    {
        for (int i = 0; i < this.states.Count; i++)
        {
            this.states[i].Initialize(entity);
        }
    }
}
