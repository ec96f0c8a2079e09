using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.AI.Amas
{
    /// <summary>
    /// A row of the agent group database: the agents of a group, named (rows of the <see cref="AgentDefinition"/>
    /// database) by its Agent elements.
    /// </summary>
    public class AgentGroupDefinition : IDatatableElement
    {
        private AgentDefinition[] agentDefinitions;

        [XmlIgnore]
        public StaticString Name { get; private set; }

        [XmlAttribute("Name")]
        public string XmlSerializableName
        {
            get { return this.Name; }
            set { this.Name = value; }
        }

        [XmlElement("Agent")]
        public string[] AgentReferences { get; set; }

        /// <summary>
        /// Gets the definitions of the group's agents, looked up once (again after <see cref="Release"/>); an unknown
        /// name is logged and left out.
        /// </summary>
        [XmlIgnore]
        public AgentDefinition[] AgentDefinitions
        {
            get
            {
                if (this.agentDefinitions == null)
                {
                    List<AgentDefinition> definitions = new List<AgentDefinition>();
                    IDatabase<AgentDefinition> database = Databases.GetDatabase<AgentDefinition>(false);
                    foreach (string reference in this.AgentReferences ?? new string[0])
                    {
                        AgentDefinition definition;
                        if (database != null && database.TryGetValue(reference, out definition))
                        {
                            definitions.Add(definition);
                        }
                        else
                        {
                            Diagnostics.Diagnostics.LogError("[Amas] The agent group {0} names an unknown agent {1}.", this.Name, reference);
                        }
                    }

                    this.agentDefinitions = definitions.ToArray();
                }

                return this.agentDefinitions;
            }
        }

        /// <summary>
        /// Drops the looked-up agent definitions.
        /// </summary>
        public void Release()
        {
            this.agentDefinitions = null;
        }
    }
}
