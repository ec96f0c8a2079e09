using System;
using System.Collections;
using System.Collections.Generic;

namespace Cyrotor.Unity.AI.Amas
{
    /// <summary>
    /// A group of agents about one context object (an empire, a city...), made from its definition, with child groups.
    /// Initialize makes the agents (again, so a changed tree can be initialized anew), Load gives them the curves of
    /// their definitions; Reset and a run go through the children before the group's own agents, so that an agent can
    /// read the agents of its child groups.
    /// </summary>
    public class AgentGroup
    {
        private Agent[] agents = new Agent[0];

        public AgentGroup(AgentGroupDefinition agentGroupDefinition, object contextObject, AgentGroup parent)
        {
            if (agentGroupDefinition == null)
            {
                throw new ArgumentNullException("agentGroupDefinition");
            }

            this.AgentGroupDefinition = agentGroupDefinition;
            this.ContextObject = contextObject;
            this.Parent = parent;
            this.Children = new List<AgentGroup>();
        }

        public AgentGroupDefinition AgentGroupDefinition { get; private set; }

        public StaticString Name
        {
            get { return this.AgentGroupDefinition.Name; }
        }

        public object ContextObject { get; private set; }

        public AgentGroup Parent { get; private set; }

        public List<AgentGroup> Children { get; private set; }

        public Agent[] Agents
        {
            get { return this.agents; }
        }

        /// <summary>
        /// Adds a child group about the context object (its agents are made at the next Initialize).
        /// </summary>
        public AgentGroup AddChild(AgentGroupDefinition agentGroupDefinition, object contextObject)
        {
            AgentGroup child = new AgentGroup(agentGroupDefinition, contextObject, this);
            this.Children.Add(child);
            return child;
        }

        /// <summary>
        /// Releases and removes the child groups about the context object.
        /// </summary>
        public void RemoveChild(object contextObject)
        {
            foreach (AgentGroup child in this.Children.FindAll(child => object.Equals(child.ContextObject, contextObject)))
            {
                child.Release();
                this.Children.Remove(child);
            }
        }

        public Agent GetAgent(StaticString agentName)
        {
            return Array.Find(this.agents, agent => agent.Name == agentName);
        }

        /// <summary>
        /// Makes the agents of the definition (releasing those made before), then those of the children.
        /// </summary>
        public IEnumerator Initialize()
        {
            this.ReleaseAgents();
            List<Agent> created = new List<Agent>();
            foreach (AgentDefinition definition in this.AgentGroupDefinition.AgentDefinitions)
            {
                Type type = string.IsNullOrEmpty(definition.AssemblyQualifiedName) ? typeof(Agent) : Type.GetType(definition.AssemblyQualifiedName);
                if (type == null || !typeof(Agent).IsAssignableFrom(type))
                {
                    Diagnostics.Diagnostics.LogError("[Amas] Agent {0}: no agent class {1}.", definition.Name, definition.AssemblyQualifiedName);
                    continue;
                }

                Agent agent = (Agent)Activator.CreateInstance(type);
                agent.Initialize(definition, this);
                created.Add(agent);
            }

            this.agents = created.ToArray();

            foreach (AgentGroup child in this.Children)
            {
                yield return child.Initialize();
            }
        }

        /// <summary>
        /// Gives each agent the curve its definition names, then loads the children.
        /// </summary>
        public IEnumerator Load()
        {
            foreach (Agent agent in this.agents)
            {
                if (!string.IsNullOrEmpty(agent.AgentDefinition.CurveReference))
                {
                    agent.LoadCurve(agent.AgentDefinition.CurveReference);
                }
            }

            foreach (AgentGroup child in this.Children)
            {
                yield return child.Load();
            }
        }

        /// <summary>
        /// Starts a new evaluation: every agent of the tree is reset, then computes its initial value.
        /// </summary>
        public void Reset()
        {
            this.ForEachAgent(agent => agent.Reset(), false);
            this.ForEachAgent(agent => agent.InitializeValue(), true);
        }

        public void Release()
        {
            foreach (AgentGroup child in this.Children)
            {
                child.Release();
            }

            this.ReleaseAgents();
        }

        /// <summary>
        /// One pass of a run: the enabled agents of the tree compute their values.
        /// </summary>
        protected void ComputeValues()
        {
            this.ForEachAgent(agent => agent.UpdateValue(), true);
        }

        private void ForEachAgent(Action<Agent> action, bool enabledOnly)
        {
            foreach (AgentGroup child in this.Children)
            {
                child.ForEachAgent(action, enabledOnly);
            }

            foreach (Agent agent in this.agents)
            {
                if (!enabledOnly || agent.Enable)
                {
                    action(agent);
                }
            }
        }

        private void ReleaseAgents()
        {
            foreach (Agent agent in this.agents)
            {
                agent.Release();
            }

            this.agents = new Agent[0];
        }
    }
}
