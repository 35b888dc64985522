using System;
using System.Collections.Generic;

namespace Cyrotor.Unity.AI.Amas
{
    /// <summary>
    /// Names of groups from a group down to the groups that hold the wanted agents, separated by
    /// '/', as "ResourceEvaluationAmas/CityAgentGroup". The path is followed from the group it is
    /// applied to when its first name is that group's; otherwise from the root of the tree. Each
    /// name after the first goes down to every child group of that name.
    /// </summary>
    public class AgentGroupPath
    {
        private readonly StaticString[] groupNames;

        public AgentGroupPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            this.Path = path;
            string[] names = path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            this.groupNames = Array.ConvertAll(names, name => new StaticString(name.Trim()));
        }

        public string Path { get; private set; }

        /// <summary>
        /// The groups at the end of the path; empty when the path leads nowhere.
        /// </summary>
        public List<AgentGroup> GetGroups(AgentGroup agentGroup)
        {
            if (agentGroup == null)
            {
                throw new ArgumentNullException("agentGroup");
            }

            List<AgentGroup> groups = new List<AgentGroup>();
            if (this.groupNames.Length == 0)
            {
                return groups;
            }

            AgentGroup start = (agentGroup.Name == this.groupNames[0]) ? agentGroup : agentGroup.Root;
            if (start.Name != this.groupNames[0])
            {
                return groups;
            }

            groups.Add(start);
            for (int depth = 1; depth < this.groupNames.Length; depth++)
            {
                List<AgentGroup> next = new List<AgentGroup>();
                for (int index = 0; index < groups.Count; index++)
                {
                    List<AgentGroup> children = groups[index].Children;
                    for (int childIndex = 0; childIndex < children.Count; childIndex++)
                    {
                        if (children[childIndex].Name == this.groupNames[depth])
                        {
                            next.Add(children[childIndex]);
                        }
                    }
                }

                groups = next;
            }

            return groups;
        }

        /// <summary>
        /// The agents of that name in the groups at the end of the path; null when there is none.
        /// </summary>
        public Agent[] GetValidatedAgents(AgentGroup agentGroup, StaticString agentName)
        {
            List<AgentGroup> groups = this.GetGroups(agentGroup);
            List<Agent> agents = new List<Agent>();
            for (int index = 0; index < groups.Count; index++)
            {
                Agent agent = groups[index].GetAgent(agentName);
                if (agent != null)
                {
                    agents.Add(agent);
                }
            }

            return (agents.Count > 0) ? agents.ToArray() : null;
        }

        public override string ToString()
        {
            return this.Path;
        }
    }
}
