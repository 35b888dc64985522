using System;
using System.Collections;
using System.Collections.Generic;

namespace Cyrotor.Unity.AI.Amas
{
    /// <summary>
    /// The agents built from one group definition for one context object, and the child groups
    /// added under it. An agent found through a group (by name or by path) while another agent of
    /// the same AMAS is initialized or reset becomes an agent that other one depends on.
    /// </summary>
    public class AgentGroup
    {
        private readonly List<Agent> agents = new List<Agent>();

        private bool agentsCreated;

        private bool agentsLoaded;

        public AgentGroup(AgentGroupDefinition definition, object contextObject, AgentGroup parent)
        {
            if (definition == null)
            {
                throw new ArgumentNullException("definition");
            }

            this.Definition = definition;
            this.ContextObject = contextObject;
            this.Parent = parent;
            this.Children = new List<AgentGroup>();
        }

        public AgentGroupDefinition Definition { get; private set; }

        public StaticString Name
        {
            get
            {
                return this.Definition.Name;
            }
        }

        public object ContextObject { get; private set; }

        public AgentGroup Parent { get; private set; }

        public List<AgentGroup> Children { get; private set; }

        /// <summary>
        /// The root group of the tree this group belongs to.
        /// </summary>
        public AgentGroup Root
        {
            get
            {
                AgentGroup group = this;
                while (group.Parent != null)
                {
                    group = group.Parent;
                }

                return group;
            }
        }

        /// <summary>
        /// The agent being initialized or reset in this tree, if any.
        /// </summary>
        internal Agent AgentInPreparation { get; set; }

        /// <summary>
        /// Adds a group built from the definition for the context object; its agents are built by
        /// the next Initialize.
        /// </summary>
        public AgentGroup AddChild(AgentGroupDefinition definition, object contextObject)
        {
            AgentGroup child = new AgentGroup(definition, contextObject, this);
            this.Children.Add(child);
            return child;
        }

        /// <summary>
        /// Releases and removes the child groups of the context object; false when there is none.
        /// </summary>
        public bool RemoveChild(object contextObject)
        {
            bool removed = false;
            for (int index = this.Children.Count - 1; index >= 0; index--)
            {
                if (object.Equals(this.Children[index].ContextObject, contextObject))
                {
                    this.Children[index].Release();
                    this.Children.RemoveAt(index);
                    removed = true;
                }
            }

            return removed;
        }

        /// <summary>
        /// The agent of this group with that name, or null.
        /// </summary>
        public Agent GetAgent(StaticString agentName)
        {
            for (int index = 0; index < this.agents.Count; index++)
            {
                if (this.agents[index].Name == agentName)
                {
                    this.RegisterDependency(this.agents[index]);
                    return this.agents[index];
                }
            }

            return null;
        }

        /// <summary>
        /// The intensity of the highest criticity the named agent knows; 0 when the agent is
        /// missing, disabled or not evaluated yet.
        /// </summary>
        public float GetAgentCriticityMaxIntensity(StaticString agentName)
        {
            Agent agent = this.GetAgent(agentName);
            if (agent == null || !agent.Enable || agent.CriticityMax == null || float.IsNaN(agent.CriticityMax.Intensity))
            {
                return 0f;
            }

            return agent.CriticityMax.Intensity;
        }

        /// <summary>
        /// Builds and initializes the agents of the groups that have none yet, this one first.
        /// </summary>
        public IEnumerator Initialize()
        {
            if (!this.agentsCreated)
            {
                this.agentsCreated = true;
                AgentDefinition[] agentDefinitions = this.Definition.AgentDefinitions ?? new AgentDefinition[0];
                AgentGroup root = this.Root;
                for (int index = 0; index < agentDefinitions.Length; index++)
                {
                    Agent agent = this.Definition.CreateAgent(agentDefinitions[index]);
                    if (agent == null)
                    {
                        continue;
                    }

                    this.agents.Add(agent);
                    root.AgentInPreparation = agent;
                    try
                    {
                        agent.Initialize(agentDefinitions[index], this);
                    }
                    finally
                    {
                        root.AgentInPreparation = null;
                    }
                }

                yield return null;
            }

            for (int index = 0; index < this.Children.Count; index++)
            {
                yield return this.Children[index].Initialize();
            }
        }

        /// <summary>
        /// Loads the agents of the groups that were not loaded yet.
        /// </summary>
        public IEnumerator Load()
        {
            if (!this.agentsLoaded && this.agentsCreated)
            {
                this.agentsLoaded = true;
                for (int index = 0; index < this.agents.Count; index++)
                {
                    this.agents[index].Load();
                }

                yield return null;
            }

            for (int index = 0; index < this.Children.Count; index++)
            {
                yield return this.Children[index].Load();
            }
        }

        /// <summary>
        /// Resets every agent of the tree from this group down; what the agents depend on is found
        /// again meanwhile.
        /// </summary>
        public void Reset()
        {
            AgentGroup root = this.Root;
            for (int index = 0; index < this.agents.Count; index++)
            {
                Agent agent = this.agents[index];
                agent.ClearInfluencers();
                root.AgentInPreparation = agent;
                try
                {
                    agent.Reset();
                }
                finally
                {
                    root.AgentInPreparation = null;
                }
            }

            for (int index = 0; index < this.Children.Count; index++)
            {
                this.Children[index].Reset();
            }
        }

        public void Release()
        {
            for (int index = 0; index < this.Children.Count; index++)
            {
                this.Children[index].Release();
            }

            for (int index = 0; index < this.agents.Count; index++)
            {
                this.agents[index].Release();
            }

            this.Children.Clear();
            this.agents.Clear();
            this.agentsCreated = false;
            this.agentsLoaded = false;
        }

        /// <summary>
        /// Calls the action on every agent of the tree from this group down, groups first to last,
        /// each group before its children.
        /// </summary>
        public void ForEachAgent(Action<Agent> action)
        {
            for (int index = 0; index < this.agents.Count; index++)
            {
                action(this.agents[index]);
            }

            for (int index = 0; index < this.Children.Count; index++)
            {
                this.Children[index].ForEachAgent(action);
            }
        }

        internal void RegisterDependency(Agent agent)
        {
            Agent dependent = this.Root.AgentInPreparation;
            if (dependent != null)
            {
                dependent.AddInfluencer(agent);
            }
        }
    }
}
