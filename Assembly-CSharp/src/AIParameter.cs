/*
 * Holds a named AI parameter whose value is an expression text. Setting the XML text stores the
 * expression and converts it with Interpreter.InfixTransform into tokens, and GetValue evaluates
 * those tokens against a simulation object. The result comes back as a float: string results are
 * parsed, and every other non-float result becomes 0. The nested AIModifier is a plain name and
 * value pair read from XML attributes.
 */
using System;                                                                                                                   // Line: 1
using System.Xml.Serialization;                                                                                                 // Line: 2
using Cyrotor.Unity.Simulation;                                                                                               // Line: 3
using Cyrotor.Unity.Simulation.Advanced;                                                                                      // Line: 4

public class AIParameter                                                                                                        // Line: 6
{                                                                                                                               // Line: 7
	/// <summary>
	/// Tokens produced from the expression text; rebuilt on every set of
	/// XmlSerializableInterperterValue and read by GetValue.
	/// </summary>
	private object[] interpreterTokens;                                                                                     // Line: 8

	/// <summary>
	/// Raw expression text as last set, returned unchanged by the getter so the value round-trips
	/// through XML.
	/// </summary>
	private string initialValue = string.Empty;                                                                             // Line: 9

	/// <summary>
	/// Read from an XML attribute of the parameter element by XmlSerializer.
	/// </summary>
	[XmlAttribute]                                                                                                          // Line: 10
	public string Name                                                                                                      // Line: 11
	{                                                                                                                       // Line: 12
		get;                                                                                                            // Line: 13
		set;                                                                                                            // Line: 14
	}                                                                                                                       // Line: 15

	/// <summary>
	/// Mapped to the element's text content; the XML serializer sets it when reading, which is how
	/// the tokens get built.
	/// </summary>
	[XmlText]                                                                                                               // Line: 16
	public string XmlSerializableInterperterValue                                                                           // Line: 17
	{                                                                                                                       // Line: 18
		// Returns the original text, not a rendering of the tokens.
		get                                                                                                             // Line: 19
		{                                                                                                               // Line: 20
			return this.initialValue;                                                                               // Line: 21
		}                                                                                                               // Line: 22
		set                                                                                                             // Line: 23
		{                                                                                                               // Line: 24
			this.initialValue = value;                                                                              // Line: 25
			// The tokens are computed once here, so GetValue does not reparse the text on each
			// call.
			this.interpreterTokens = Interpreter.InfixTransform(value);                                             // Line: 26
		}                                                                                                               // Line: 27
	}                                                                                                                       // Line: 28

	/// <summary>
	/// Example: if the expression evaluates to the string "4", the result is 4f; if it evaluates to
	/// the float 1.5, that value is returned as is.
	/// </summary>
	public float GetValue(SimulationObject contextSimulationObject)                                                         // Line: 30
	{                                                                                                                       // Line: 31
		// A context object is required; null is rejected with ArgumentNullException rather than
		// evaluated.
		if (contextSimulationObject == null)                                                                            // Line: 32
		{                                                                                                               // Line: 33
			throw new ArgumentNullException("contextSimulationObject");                                             // Line: 34
		}                                                                                                               // Line: 35
		// A new context is built around the given object on every call.
		InterpreterContext context = new InterpreterContext(contextSimulationObject);                                   // Line: 36
		object result = Interpreter.Execute(this.interpreterTokens, context);                                           // Line: 37
		// Some expressions evaluate to a string; a numeric string is converted to float, while one
		// that does not parse stays a string and yields 0 below.
		if (result is string)                                                                                           // Line: 38
		{                                                                                                               // Line: 39
			float parsedValue;                                                                                      // Line: 41
			// float.TryParse without a format provider uses the current culture, so, for example,
			// "2.5" parses to 2.5 only where the decimal separator is a dot.
			if (float.TryParse((string)result, out parsedValue))                                                    // Line: 40
			{                                                                                                       // Line: 42
				result = parsedValue;                                                                           // Line: 43
			}                                                                                                       // Line: 44
		}                                                                                                               // Line: 45
		// Only a boxed float passes: a null result, an unparsed string, or another numeric type
		// such as a boxed int 3 or a double all give 0.
		if (result == null || !(result is float))                                                                       // Line: 46
		{                                                                                                               // Line: 47
			// A null result from the evaluation also ends here, so it cannot be told apart from a
			// real result of 0.
			return 0f;                                                                                              // Line: 48
		}                                                                                                               // Line: 49
		// Unboxes the float confirmed by the check above.
		return (float)result;                                                                                           // Line: 50
	}                                                                                                                       // Line: 51

	/// <summary>
	/// Name and value pair; the strategy layer returns arrays of these from the current plan's
	/// parameter-modifier groups.
	/// </summary>
	public class AIModifier                                                                                                 // Line: 53
	{                                                                                                                       // Line: 54
		/// <summary>
		/// Both members are read from attributes of the modifier's XML element.
		/// </summary>
		[XmlAttribute]                                                                                                  // Line: 55
		public string Name                                                                                              // Line: 56
		{                                                                                                               // Line: 57
			get;                                                                                                    // Line: 58
			set;                                                                                                    // Line: 59
		}                                                                                                               // Line: 60

		/// <summary>
		/// Stored as given; no range is enforced.
		/// </summary>
		[XmlAttribute]                                                                                                  // Line: 61
		public float Value                                                                                              // Line: 62
		{                                                                                                               // Line: 63
			get;                                                                                                    // Line: 64
			set;                                                                                                    // Line: 65
		}                                                                                                               // Line: 66
	}                                                                                                                       // Line: 67
}                                                                                                                               // Line: 68
