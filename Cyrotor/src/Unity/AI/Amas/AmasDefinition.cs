using System.Xml.Serialization;

namespace Cyrotor.Unity.AI.Amas
{
    /// <summary>
    /// The agent group definition of an <see cref="Amas"/>, the root group, with the number of passes of a run.
    /// </summary>
    public class AmasDefinition : AgentGroupDefinition
    {
        public AmasDefinition()
        {
            this.Iterations = 1;
        }

        [XmlAttribute]
        public int Iterations { get; set; }
    }
}
