namespace Cyrotor.Unity.Simulation
{
    /// <summary>
    /// A modifier that reaches a property: the modifier, the descriptor holder it comes from, and the index of the
    /// token of its path that selected the object it applies through.
    /// </summary>
    public class SimulationModifierProvider
    {
        public SimulationModifierProvider(SimulationModifierDescriptor modifierDescriptor, SimulationDescriptorHolder descriptorHolder, int pathIndex)
        {
            this.ModifierDescriptor = modifierDescriptor;
            this.DescriptorHolder = descriptorHolder;
            this.PathIndex = pathIndex;
        }

        public SimulationDescriptorHolder DescriptorHolder { get; private set; }

        public SimulationModifierDescriptor ModifierDescriptor { get; private set; }

        public int PathIndex { get; private set; }
    }
}
