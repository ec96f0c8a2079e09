using Cyrotor.Unity.Xml;

namespace Cyrotor.Unity.Simulation.Advanced
{
    /// <summary>
    /// The name of a cost reduction in data: <c>&lt;CostReductionReference Name="..."/&gt;</c>.
    /// </summary>
    public class CostReductionReference : XmlNamedReference
    {
        public StaticString CostReductionName
        {
            get { return this.Name; }
        }
    }
}
