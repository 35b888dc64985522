/*
 * Runs a list of named states with one of them active. A subclass registers the states in
 * FillStateList, and Initialize then initializes each one. Each Update picks the first registered
 * state if none is active, follows any handover the active state asks for by name, then updates
 * the active state. Assigning CurrentState ends the outgoing state and begins the incoming one.
 * The XML methods save and restore the active state by name and need the state list filled first.
 */
using System.Collections.Generic;

using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

namespace Cyrotor.Unity.AI.SimpleStateMachine
{
    public abstract class StateMachine : IXmlSerializable
    {
        /// <summary>
        /// Holds the names visited during one validity check. It is cleared at the start of each
        /// check, so a chain of handovers that loops back stops instead of cycling forever.
        /// </summary>
        private List<StaticString> alreadyTriedPlan = new List<StaticString>();

        private IState currentState = null;

        private List<IState> states = new List<IState>();

        protected StateMachine()
        { }

        /// <summary>
        /// Gets or sets the current state.
        /// </summary>
        public IState CurrentState
        {
            get
            {
                return this.currentState;
            }
            // Null is allowed on either side: with no outgoing state End is skipped, and assigning
            // null ends the current state without beginning another. Assigning the same state
            // again ends it and then begins it.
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

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public virtual void Initialize()
        {
            this.FillStateList();
            this.InitializeStates();
        }

        /// <summary>
        /// Updates this instance.
        /// </summary>
        public virtual void Update()
        {
            // The first registered state is the default, so at least one state must be registered
            // before the first Update; an empty list throws here.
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
        /// Finds the state by its name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public IState FindStateByName(StaticString name)
        {
            // A linear search that returns the first match, so with duplicate names the earlier
            // registered state wins; it returns null when nothing matches.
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
        /// Reads the XML.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public virtual void ReadXml(XmlReader reader)
        {
            string stateName = reader.GetAttribute("CurrentStateName");

            reader.ReadStartElement();

            for (int i = 0; i < this.states.Count; i++)
            {
                if (this.states[i].Name == stateName)
                {
                    // The field is set directly rather than through CurrentState, so the matched
                    // state is not begun here; its saved content is then read into that same
                    // instance.
                    this.currentState = this.states[i];
                    reader.ReadElementSerializable("CurrentState", ref this.currentState);
                    break;
                }
            }

            // When no registered state matches the saved name, the CurrentState element is
            // skipped, so the reader ends past it either way.
            if (this.currentState == null && reader.IsStartElement("CurrentState"))
            {
                reader.Skip();
            }
        }

        /// <summary>
        /// Writes the XML.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public virtual void WriteXml(XmlWriter writer)
        {
            if (this.currentState != null)
            {
                writer.WriteAttributeString("CurrentStateName", this.currentState.Name);
                writer.WriteElementSerializable("CurrentState", ref this.currentState);
            }
        }

        /// <summary>
        /// Releases this instance.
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

        /// <summary>
        /// Registers a new state to the machine.
        /// </summary>
        /// <param name="state">The state.</param>
        protected void RegisterState(IState state)
        {
            this.states.Add(state);
        }

        /// <summary>
        /// Verifies that the <see cref="CurrentState"/> is valid according to the game context and change the state of needed.
        /// </summary>
        protected virtual void VerifyCurrentStateValidity()
        {
            // Follows the chain of requested handovers until a state is content, a name is
            // unknown, or a name repeats. Example: if A asks for B, B for C and C for B, B is
            // already tried, the loop stops on B, and the machine switches from A to B. If C
            // instead named an unknown state, candidateState ends null and A stays active.
            alreadyTriedPlan.Clear();
            alreadyTriedPlan.Add(this.CurrentState.Name);

            StaticString candidateStateName;
            if (this.CurrentState.NeedToChangeTheCurrentState(out candidateStateName))
            {
                IState candidateState = null;
                do
                {
                    candidateState = this.FindStateByName(candidateStateName);

                    if (candidateState == null)
                    {
                        break;
                    }

                    if (alreadyTriedPlan.Contains(candidateStateName))
                    {
                        break;
                    }

                    alreadyTriedPlan.Add(candidateStateName);
                } while (candidateState.NeedToChangeTheCurrentState(out candidateStateName));

                // A chain that leads back to the current state, such as A to B to A, leaves the
                // machine where it is without ending and restarting A.
                if (candidateState != null && this.CurrentState.Name != candidateState.Name)
                {
                    this.CurrentState = candidateState;
                }
            }
        }

        /// <summary>
        /// Initializes all the states.
        /// </summary>
        private void InitializeStates()
        {
            for (int i = 0; i < this.states.Count; i++)
            {
                this.states[i].Initialize();
            }
        }

        /// <summary>
        /// Subclasses register their states here through RegisterState; registration order decides
        /// which state Update picks first.
        /// </summary>
        protected abstract void FillStateList();
    }
}
