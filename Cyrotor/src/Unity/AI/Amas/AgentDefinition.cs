using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.AI.Amas
{
    /// <summary>
    /// A row of the agent database: the agent class (AssemblyQualifiedName, <see cref="Agent"/> when empty), its value
    /// range and the curve that turns its value into a criticity (none: the criticity is the normalized value).
    /// </summary>
    public class AgentDefinition : IDatatableElement
    {
        public AgentDefinition()
        {
            this.ValueMin = 0f;
            this.ValueMax = 1f;
        }

        [XmlIgnore]
        public StaticString Name { get; private set; }

        [XmlAttribute("Name")]
        public string XmlSerializableName
        {
            get { return this.Name; }
            set { this.Name = value; }
        }

        [XmlAttribute]
        public string AssemblyQualifiedName { get; set; }

        [XmlAttribute]
        public string CurveReference { get; set; }

        [XmlAttribute]
        public float ValueMin { get; set; }

        [XmlAttribute]
        public float ValueMax { get; set; }
    }
}
