/*
 * Event data that names a resource definition, one of its property names, and a simulation object
 * given as the location. All three are set once in the constructor and cannot be changed
 * afterwards.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;
using System;

public class ResourcePropertyChangeEventArgs : EventArgs
{
	public ResourcePropertyChangeEventArgs(ResourceDefinition resourceDefinition, StaticString resourcePropertyName, SimulationObject location)
	{
		this.Location = location;
		this.ResourceDefinition = resourceDefinition;
		this.ResourcePropertyName = resourcePropertyName;
	}

	public SimulationObject Location { get; private set; }

	public ResourceDefinition ResourceDefinition { get; private set; }

	public StaticString ResourcePropertyName { get; private set; }
}
