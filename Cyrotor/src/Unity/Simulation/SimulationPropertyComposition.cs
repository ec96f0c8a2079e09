namespace Cyrotor.Unity.Simulation
{
    /// <summary>
    /// How a property takes in the values that the children of its object have for the same property.
    /// </summary>
    public enum SimulationPropertyComposition
    {
        /// <summary>
        /// The children's values are not taken in.
        /// </summary>
        None,

        /// <summary>
        /// The children's values are added to the base value before the modifiers apply; tooltips show them split by
        /// the class of each child.
        /// </summary>
        Split
    }
}
