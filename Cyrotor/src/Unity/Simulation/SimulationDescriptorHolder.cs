namespace Cyrotor.Unity.Simulation
{
    /// <summary>
    /// A descriptor as a simulation object holds it: the descriptor and the object (the context) that holds it.
    /// </summary>
    public class SimulationDescriptorHolder
    {
        public SimulationDescriptorHolder(SimulationDescriptor descriptor, SimulationObject context)
        {
            this.Descriptor = descriptor;
            this.Context = context;
        }

        public SimulationObject Context { get; private set; }

        public SimulationDescriptor Descriptor { get; private set; }
    }
}
