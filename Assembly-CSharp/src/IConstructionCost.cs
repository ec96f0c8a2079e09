/*
 * Binary-serializable construction cost for one resource. It can be cloned, valued with or without
 * a simulation context, and carries two instant flags.
 */
using Cyrotor.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public interface IConstructionCost : IBinarySerializable
{
    bool Instant { get; }

    bool InstantOnCompletion { get; }

    Cyrotor.StaticString ResourceName { get; }

    IConstructionCost Clone();

    float GetValue();

    float GetValue(SimulationObject context);
}
