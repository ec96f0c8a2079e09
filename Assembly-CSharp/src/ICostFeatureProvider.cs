/*
 * Supplies the empire, context wrapper and constructible used for a cost feature.
 */
using Cyrotor.Unity.Simulation;

public interface ICostFeatureProvider
{
    Empire Empire { get; }

    SimulationObjectWrapper Context { get; }

    ConstructibleElement Constructible { get; }
}
