using System.Xml.Serialization;

namespace Cyrotor.Unity.AI.Amas
{
    /// <summary>
    /// Names agents in data: the group path and the agent name.
    /// </summary>
    public class AgentGroupPathDefinition
    {
        [XmlIgnore]
        public AgentGroupPath Path { get; private set; }

        [XmlAttribute("Path")]
        public string XmlSerializablePath
        {
            get { return this.Path == null ? null : this.Path.ToString(); }
            set { this.Path = new AgentGroupPath(value); }
        }

        [XmlAttribute]
        public string AgentReference { get; set; }
    }
}
