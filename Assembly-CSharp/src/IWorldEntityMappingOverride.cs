/*
 * Lets an entity supply its own mapping name or interpreter context, each through a Try method.
 */
using Cyrotor.Unity.Simulation.Advanced;

public interface IWorldEntityMappingOverride
{
	bool TryResolve(out string mappingName);

	bool TryResolve(out InterpreterContext context);
}
