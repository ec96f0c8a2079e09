using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Simulation.Advanced
{
    /// <summary>
    /// A reduction of costs that constructible elements name (CostReductionReference); a row of the CostReduction
    /// database, which the treasury applies.
    /// </summary>
    public class CostReduction : IDatatableElement
    {
        /// <summary>
        /// The kind of cost that a reduction lowers.
        /// </summary>
        public enum ReductionType
        {
            Buyout
        }

        [XmlIgnore]
        public StaticString Name { get; private set; }

        [XmlAttribute("Name")]
        public string XmlSerializableName
        {
            get { return this.Name; }
            set { this.Name = value; }
        }
    }
}
