/*
 * Evaluates a victory condition written as interpreter text. Setting the XML text compiles it once
 * with Interpreter.InfixTransform. Each Evaluate call runs the compiled form against an
 * InterpreterContext and converts the result to bool, and any missing input or failed conversion
 * gives false.
 */
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Security;
using System.Xml.Serialization;

public class InterpreterBasedVictoryCondition : VictoryCondition
{
	private object[] compiledExpression;

	private string expression = string.Empty;

	[XmlText]
	public string XmlSerializableInterperterExpression
	{
		get
		{
			return this.expression;
		}
		set
		{
			this.expression = value;
			this.compiledExpression = Interpreter.InfixTransform(value);
		}
	}

	public override bool Evaluate(params object[] parameters)
	{
		if (parameters == null)
		{
			return false;
		}
		if (parameters.Length == 0)
		{
			return false;
		}
		InterpreterContext interpreterContext = parameters[0] as InterpreterContext;
		if (interpreterContext == null)
		{
			return false;
		}
		return this.Evaluate(interpreterContext);
	}

	public bool Evaluate(InterpreterContext context)
	{
		if (this.compiledExpression == null)
		{
			return false;
		}
		object result = Interpreter.Execute(this.compiledExpression, context);
		try
		{
			// Convert.ChangeType turns a non-zero number or the string "True" into true; anything
			// it rejects falls into the catch.
			return (bool)Convert.ChangeType(result, typeof(bool));
		}
		catch
		{
			return false;
		}
	}
}
