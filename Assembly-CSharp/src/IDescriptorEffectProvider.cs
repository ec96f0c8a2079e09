/*
 * Supplies simulation descriptors and a default class name.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Simulation;

public interface IDescriptorEffectProvider
{
    Cyrotor.StaticString DefaultClass { get; }

    IEnumerable<SimulationDescriptor> GetDescriptors();
}
