/*
 * Serializable state machine over strategic plan states that subclasses register during
 * Initialize. Setting CurrentState ends the previous state and begins the new one. Update starts
 * from the first registered state, follows any chain of requested transitions, and then updates
 * whichever state is current. Saving writes the current state's name as an attribute plus the
 * state's content; loading finds the registered state with that name and reads into it, so states
 * must already be registered before ReadXml.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public abstract class AIStrategicPlan_StateMachine : IXmlSerializable
{
    private IAIStrategicPlan_State currentState;

    /// <summary>
    /// Names visited during one transition check; the list is cleared at the start of each check.
    /// </summary>
    private List<StaticString> alreadyTriedPlan = new List<StaticString>();

    private List<IAIStrategicPlan_State> states = new List<IAIStrategicPlan_State>();

    protected abstract void FillStrategicPlanList();

    public IAIStrategicPlan_State CurrentState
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

    public virtual void Initialize(AIEntity_Empire aiEntity)
    {
        this.FillStrategicPlanList();
        this.InitializePlanList(aiEntity);
    }

    /// <summary>
    /// Requires at least one registered state, since states[0] is read when no state is current.
    /// </summary>
    public virtual void Update()
    {
        if (this.CurrentState == null)
        {
            this.CurrentState = states[0];
        }
        this.VerifyCurrentStateValidity();
        if (this.CurrentState != null)
        {
            this.CurrentState.Update();
        }
    }

    public AIStrategicPlanDefinition GetCurrentAIStrategicPlanDefinition()
    {
        if (this.CurrentState != null)
        {
            return CurrentState.GetCurrentAIStrategicPlanDefinition();
        }
        return null;
    }

    public IAIStrategicPlan_State FindStateByName(StaticString name)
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
    /// Assigns the field directly, so End and Begin are not called, and the matching registered
    /// state is filled in place. When no state matches, a CurrentState element is skipped instead.
    /// </summary>
    public virtual void ReadXml(XmlReader reader)
    {
        string attribute = reader.GetAttribute("CurrentStateName");
        reader.ReadStartElement();
        for (int i = 0; i < this.states.Count; i++)
        {
            if (this.states[i].Name == attribute)
            {
                this.currentState = this.states[i];
                reader.ReadElementSerializable<IAIStrategicPlan_State>("CurrentState", ref this.currentState);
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
            writer.WriteAttributeString<StaticString>("CurrentStateName", this.currentState.Name);
            writer.WriteElementSerializable<IAIStrategicPlan_State>("CurrentState", ref this.currentState);
        }
    }

    /// <summary>
    /// Setting CurrentState to null ends the current state before all registered states are
    /// released.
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

    protected void RegisterState(IAIStrategicPlan_State state)
    {
        this.states.Add(state);
    }

    private void InitializePlanList(AIEntity_Empire aiEntity)
    {
        for (int i = 0; i < this.states.Count; i++)
        {
            this.states[i].Initialize(aiEntity);
        }
    }

    /// <summary>
    /// Follows the requested transitions: each candidate state is itself asked whether to move on,
    /// even though it is not current. A chain that reaches an unknown name leaves the state
    /// unchanged. A chain that reaches an already visited name stops on that state. Example: Start
    /// → Expand → Enhance → Start ends on Start, so nothing changes; Start → Expand → Enhance →
    /// Expand switches to Expand.
    /// </summary>
    private void VerifyCurrentStateValidity()
    {
        this.alreadyTriedPlan.Clear();
        this.alreadyTriedPlan.Add(this.CurrentState.Name);
        StaticString nextStateName;
        if (this.CurrentState.NeedToChangeTheCurrentState(out nextStateName))
        {
            IAIStrategicPlan_State nextState = null;
            do
            {
                nextState = this.FindStateByName(nextStateName);
                if (nextState == null)
                {
                    break;
                }
                if (this.alreadyTriedPlan.Contains(nextStateName))
                {
                    break;
                }
                this.alreadyTriedPlan.Add(nextStateName);
            }
            while (nextState.NeedToChangeTheCurrentState(out nextStateName));
            // Switches only when the chain ends on a different state, which avoids ending and
            // beginning the same state again.
            if (nextState != null && this.CurrentState.Name != nextState.Name)
            {
                this.CurrentState = nextState;
            }
        }
    }
}
