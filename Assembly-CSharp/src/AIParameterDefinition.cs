/*
 * Supplies an AI parameter with a fixed Value, which GetValue returns unchanged without using the
 * interpreter context.
 */
using Cyrotor;

public class AIParameterDefinition : Cyrotor.Unity.AI.IAIParameter
{
	public StaticString Name { get; set; }

	public float Value { get; set; }

	public float GetValue(Cyrotor.Unity.Simulation.Advanced.InterpreterContext interpreterContext)
	{
		return this.Value;
	}
}
