/*
 * The name of a simulation descriptor that an element gives to the object above the one it is
 * applied to (e.g. a city improvement's descriptors deported to its city).
 */
using Cyrotor.Unity.Simulation;

public class ParentSimulationDescriptorReference : SimulationDescriptorReference
{
}
