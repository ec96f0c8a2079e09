/*
 * Gives access to one SimulationObject through GetSimulationObject.
 */
using Cyrotor.Unity.Simulation;

public interface IPropertyEffectFeatureProvider
{
    SimulationObject GetSimulationObject();
}
