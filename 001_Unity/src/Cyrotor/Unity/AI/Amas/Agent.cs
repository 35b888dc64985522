using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.AI.Amas
{
    /// <summary>
    /// One agent of an AMAS. Its value lies in [ValueMin, ValueMax]; ValueInit is the value it
    /// computes from the game when reset, Value the one it computes at each cycle (ValueInit unless
    /// a subclass knows better). Its own criticity is where its value lies in its range (from 0 or
    /// ValueMin, whichever is higher, to ValueMax), read through its curve when it has one.
    /// The agents it looks up in its groups while it is initialized or reset are the agents it
    /// depends on: at each cycle it sends them the highest criticity it knows, and its CriticityMax
    /// is the highest of its own criticity and of those it received.
    /// </summary>
    public class Agent
    {
        protected AgentDefinition definition;

        private readonly List<Agent> influencers = new List<Agent>();

        private readonly List<AgentMessage> receivedMessages = new List<AgentMessage>();

        private AnimationCurve curve;

        public Agent()
        {
            this.Enable = true;
            this.CriticityMax = new Criticity(this, float.NaN);
            this.Criticity = this.CriticityMax;
        }

        public AgentDefinition AgentDefinition
        {
            get
            {
                return this.definition;
            }
        }

        public StaticString Name
        {
            get
            {
                return (this.definition != null) ? this.definition.Name : StaticString.Empty;
            }
        }

        public AgentGroup ParentGroup { get; private set; }

        /// <summary>
        /// The object of the agent's group (a city, an empire, a player...).
        /// </summary>
        public object ContextObject
        {
            get
            {
                return (this.ParentGroup != null) ? this.ParentGroup.ContextObject : null;
            }
        }

        public bool Enable { get; set; }

        public float ValueMin
        {
            get
            {
                return (this.definition != null) ? this.definition.ValueMin : 0f;
            }
        }

        public float ValueMax
        {
            get
            {
                return (this.definition != null) ? this.definition.ValueMax : 1f;
            }
        }

        public float ValueInit { get; set; }

        public float Value { get; set; }

        /// <summary>
        /// The agent's own criticity, computed from its value at each cycle.
        /// </summary>
        public Criticity Criticity { get; private set; }

        public Criticity CriticityMax { get; private set; }

        public virtual void Initialize(AgentDefinition agentDefinition, AgentGroup parentGroup)
        {
            if (agentDefinition == null)
            {
                throw new ArgumentNullException("agentDefinition");
            }

            this.definition = agentDefinition;
            this.ParentGroup = parentGroup;
            this.Enable = true;
        }

        /// <summary>
        /// Loads the curve named by the agent's definition, if any.
        /// </summary>
        public virtual void Load()
        {
            if (this.definition != null && !string.IsNullOrEmpty(this.definition.CurveReference))
            {
                this.LoadCurve(this.definition.CurveReference);
            }
        }

        /// <summary>
        /// Reads the agent's criticity through the curve of that name from now on.
        /// </summary>
        public void LoadCurve(StaticString curveReference)
        {
            IDatabase<AnimationCurve> database = Databases.GetDatabase<AnimationCurve>(false);
            AnimationCurve loadedCurve;
            if (database == null || StaticString.IsNullOrEmpty(curveReference) || !database.TryGetValue(curveReference, out loadedCurve))
            {
                Diagnostics.LogError("Can't find the curve '{0}' for the agent {1}.", curveReference, this.Name);
                return;
            }

            this.curve = loadedCurve;
        }

        /// <summary>
        /// Computes the initial value again and starts the agent over from it. A subclass that
        /// can't compute its values sets Enable to false instead of calling this, or after it (a
        /// normalized agent without a range): a disabled agent takes no part in the cycles.
        /// </summary>
        public virtual void Reset()
        {
            this.Enable = true;
            this.receivedMessages.Clear();
            if (this.definition == null || this.ValueMin > this.ValueMax)
            {
                Diagnostics.LogError("The agent {0} has no valid definition; it is disabled.", this.Name);
                this.Enable = false;
                return;
            }

            this.ComputeInitValue();
            this.Value = this.ValueInit;
            this.UpdateCriticity();
            this.CriticityMax = this.Criticity;
        }

        public virtual void Release()
        {
            this.influencers.Clear();
            this.receivedMessages.Clear();
            this.curve = null;
            this.ParentGroup = null;
        }

        /// <summary>
        /// Makes the agent send its criticity to the given agent from now on (until its next
        /// reset).
        /// </summary>
        public void AddInfluencer(Agent agent)
        {
            if (agent != null && agent != this && !this.influencers.Contains(agent))
            {
                this.influencers.Add(agent);
            }
        }

        public void ReceiveMessage(AgentMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            this.receivedMessages.Add(message);
        }

        /// <summary>
        /// First step of a cycle: the agent computes its value and its own criticity.
        /// </summary>
        public void Act()
        {
            this.ComputeValue();
            this.UpdateCriticity();
        }

        /// <summary>
        /// Second step of a cycle: the agent tells the agents it depends on the highest criticity
        /// it knows.
        /// </summary>
        public void SendMessages()
        {
            Criticity known = this.CriticityMax;
            if (known == null || float.IsNaN(known.Intensity) || (!float.IsNaN(this.Criticity.Intensity) && this.Criticity.Intensity > known.Intensity))
            {
                known = this.Criticity;
            }

            for (int index = 0; index < this.influencers.Count; index++)
            {
                Agent influencer = this.influencers[index];
                if (influencer.Enable)
                {
                    influencer.ReceiveMessage(new AgentMessage(this, known));
                }
            }
        }

        /// <summary>
        /// Last step of a cycle: the agent keeps the highest of its own criticity and of those it
        /// received, then forgets the messages.
        /// </summary>
        public void ProcessMessages()
        {
            Criticity highest = this.Criticity;
            for (int index = 0; index < this.receivedMessages.Count; index++)
            {
                Criticity received = this.receivedMessages[index].Criticity;
                if (received == null || float.IsNaN(received.Intensity))
                {
                    continue;
                }

                if (highest == null || float.IsNaN(highest.Intensity) || received.Intensity > highest.Intensity)
                {
                    highest = received;
                }
            }

            this.receivedMessages.Clear();
            this.CriticityMax = highest;
        }

        public override string ToString()
        {
            return string.Format("{0} = {1} (criticity {2})", this.Name, this.Value, this.CriticityMax);
        }

        internal void ClearInfluencers()
        {
            this.influencers.Clear();
        }

        protected virtual void ComputeInitValue()
        {
            float initialValue = (this.definition != null) ? this.definition.InitialValue : 0f;
            this.ValueInit = System.Math.Min(System.Math.Max(initialValue, this.ValueMin), this.ValueMax);
        }

        protected virtual void ComputeValue()
        {
            this.Value = this.ValueInit;
        }

        private void UpdateCriticity()
        {
            float intensity = float.NaN;
            if (!float.IsNaN(this.Value))
            {
                float origin = System.Math.Max(this.ValueMin, 0f);
                float range = this.ValueMax - origin;
                intensity = (range > 0f) ? (this.Value - origin) / range : ((this.Value > origin) ? 1f : 0f);
                if (this.curve != null)
                {
                    intensity = this.curve.Evaluate(intensity);
                }

                intensity = System.Math.Min(System.Math.Max(intensity, 0f), 1f);
            }

            this.Criticity = new Criticity(this, intensity);
        }
    }
}
