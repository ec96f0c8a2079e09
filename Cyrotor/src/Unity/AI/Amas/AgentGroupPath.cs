using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyrotor.Unity.AI.Amas
{
    /// <summary>
    /// A path of group names separated by '/': the first names the group a search starts from or one of its ancestors,
    /// each next one the children of that name (every group of the name, e.g. one a city).
    /// </summary>
    public class AgentGroupPath
    {
        private readonly string path;

        private readonly string[] names;

        public AgentGroupPath(string path)
        {
            this.path = path ?? string.Empty;
            this.names = this.path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Gets the agents of that name in the groups the path reaches from the group, or null when the path reaches
        /// no group.
        /// </summary>
        public Agent[] GetValidatedAgent(AgentGroup group, StaticString agentName)
        {
            AgentGroup start = group;
            while (start != null && this.names.Length > 0 && start.Name != this.names[0])
            {
                start = start.Parent;
            }

            if (start == null || this.names.Length == 0)
            {
                return null;
            }

            List<AgentGroup> groups = new List<AgentGroup> { start };
            for (int index = 1; index < this.names.Length; index++)
            {
                string name = this.names[index];
                groups = groups.SelectMany(parent => parent.Children).Where(child => child.Name == name).ToList();
            }

            if (groups.Count == 0)
            {
                return null;
            }

            return groups.Select(match => match.GetAgent(agentName)).Where(agent => agent != null).ToArray();
        }

        public override string ToString()
        {
            return this.path;
        }
    }
}
