/*
 * Supplies an AI parameter whose value comes from an expression, which is turned into tokens once
 * when InterpreterExpression is set and executed against the given context on every GetValue call.
 */
using Cyrotor;

public class AIParameterInterpreterDefinition : Cyrotor.Unity.AI.IAIParameter
{
	public StaticString Name { get; set; }

	public string InterpreterExpression
	{
		get
		{
			return this.interpreterExpression;
		}
		set
		{
			this.interpreterExpression = value;
			this.interpreterTokens = Cyrotor.Unity.Simulation.Advanced.Interpreter.InfixTransform(value);
		}
	}

	public float GetValue(Cyrotor.Unity.Simulation.Advanced.InterpreterContext interpreterContext)
	{
		object result = Cyrotor.Unity.Simulation.Advanced.Interpreter.Execute(this.interpreterTokens, interpreterContext);
		// Any result that is not a float, null included, yields 0.
		if (!(result is float))
		{
			return 0f;
		}
		return (float)result;
	}

	private object[] interpreterTokens;

	private string interpreterExpression;
}
