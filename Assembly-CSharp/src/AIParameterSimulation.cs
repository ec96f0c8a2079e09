/*
 * Exposes a simulation modifier as an AI parameter named after the property the modifier targets.
 * Each GetValue call computes the modifier against the simulation object held by the interpreter
 * context.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

public class AIParameterSimulation : IAIParameter
{
	public StaticString Name {
		get;
		protected set;
	}

	public AIParameterSimulation(SimulationModifierDescriptor modifierDescriptor)
	{
		// Both arguments are checked up front, so a null descriptor fails at construction rather
		// than on the first GetValue.
		if (modifierDescriptor == null)
		{
			throw new ArgumentNullException("modifierDescriptor");
		}
		this.Name = modifierDescriptor.TargetPropertyName;
		this.modifierDescriptor = modifierDescriptor;
	}

	public float GetValue(InterpreterContext interpreterContext)
	{
		if (interpreterContext == null)
		{
			throw new ArgumentNullException("interpreterContext");
		}
		return this.modifierDescriptor.ComputeValue(interpreterContext.SimulationObject, (SimulationObject)null, SimulationPropertyRefreshContext.GetContext(-1));
	}

	private readonly SimulationModifierDescriptor modifierDescriptor;
}
