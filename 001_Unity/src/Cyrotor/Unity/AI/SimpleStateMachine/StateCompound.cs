using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

namespace Cyrotor.Unity.AI.SimpleStateMachine
{
    /// <summary>
    /// A state that is itself a state machine, so it can be nested inside another machine as a
    /// single state.
    /// </summary>
    public abstract class StateCompound : StateMachine, IState, IXmlSerializable
    {
        public abstract StaticString Name { get; }

        protected StateCompound()
        {
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public virtual bool NeedToChangeTheCurrentState(out StaticString nextStateName)
        {
            nextStateName = StaticString.Empty;
            return false;
        }

        /// <summary>
        /// Begin and End are forwarded to the inner current state so that the nested machine
        /// follows the outer transitions.
        /// </summary>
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
                // The setter ends the inner state and clears it, so a later Begin does nothing
                // until a new inner state is set.
                this.CurrentState = null;
            }
        }
    }
}
