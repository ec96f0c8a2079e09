using Cyrotor.Unity.Xml;

namespace Cyrotor.Unity.Simulation
{
    /// <summary>
    /// The name of a simulation descriptor in data (<c>&lt;SimulationDescriptorReference Name="ClassCity"/&gt;</c>).
    /// </summary>
    public class SimulationDescriptorReference : XmlNamedReference
    {
        public SimulationDescriptorReference()
        {
        }

        public SimulationDescriptorReference(StaticString name) : base(name)
        {
        }

        /// <summary>
        /// Gets the descriptors that the references name, once: the array is kept in descriptors; unknown names are left
        /// out.
        /// </summary>
        public static SimulationDescriptor[] GetSimulationDescriptorsFromXmlReferences(SimulationDescriptorReference[] references, ref SimulationDescriptor[] descriptors)
        {
            return XmlNamedReference.GetInstancesFromXmlReferences<SimulationDescriptor>(references, ref descriptors);
        }
    }
}
