/*
 * Exposes a SimulationObject as the simulation context.
 */
using Cyrotor.Unity.Simulation;

public interface ISimulationContextProvider
{
    SimulationObject SimulationContext { get; }
}
