namespace Cyrotor.Unity.Simulation
{
    /// <summary>
    /// A property of a simulation object: the base value that the code or its descriptor sets, and the value that the
    /// last refresh computed from it.
    /// </summary>
    public class SimulationProperty
    {
        public SimulationProperty(SimulationPropertyDescriptor propertyDescriptor, float baseValue)
        {
            this.PropertyDescriptor = propertyDescriptor;
            this.BaseValue = baseValue;
            this.Value = baseValue;
        }

        public StaticString Name
        {
            get { return this.PropertyDescriptor.Name; }
        }

        public float BaseValue { get; set; }

        public float Value { get; internal set; }

        public SimulationPropertyDescriptor PropertyDescriptor { get; internal set; }

        /// <summary>
        /// Gets or sets a value indicating whether the property was made by a base value that the code set rather than
        /// by a descriptor; a descriptor that declares it later gives it its declaration.
        /// </summary>
        internal bool IsImplicit { get; set; }

        /// <summary>
        /// Gets or sets the refresh pass in which <see cref="Value"/> was last computed.
        /// </summary>
        internal int ComputedPass { get; set; }

        internal bool IsComputing { get; set; }
    }
}
