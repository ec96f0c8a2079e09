/*
 * Statistic whose value comes from an interpreter expression read from the element's XML text.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

public class InterpreterBasedGameStatisticDefinition : GameStatisticDefinition
{
	private object[] compiledExpression;

	private string expression = string.Empty;

	[XmlTextAttribute]
	public string XmlSerializableInterperterExpression
	{
		get { return this.expression; }
		set
		{
			this.expression = value;
			// Compiled on every assignment, so TryGetValue runs the compiled form without parsing
			// again.
			this.compiledExpression = Interpreter.InfixTransform(value);
		}
	}

	public override bool TryGetValue(IGame game, SimulationObject context, out float value)
	{
		// Returns false with 0 when there is no context or the expression does not yield a float.
		if (context != null)
		{
			var interpreterContext = new InterpreterContext(context);
			object result = Interpreter.Execute(this.compiledExpression, interpreterContext);
			if (result is float)
			{
				value = (float)Convert.ChangeType(result, typeof(float));
				return true;
			}
		}

		value = 0f;
		return false;
	}
}
