/*
 * Service contract that builds a GameObject from a named mapping, fed either by a simulation
 * object or by a game entity. The context is optional in both overloads, and the mapping name is
 * optional for game entities, defaulting to null.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

public interface IWorldEntityMappingService : IService
{
	GameObject Instantiate(string mappingName, SimulationObject simulationObject = null, InterpreterContext context = null);

	GameObject Instantiate(IGameEntity gameEntity, string mappingName = null, InterpreterContext context = null);
}
