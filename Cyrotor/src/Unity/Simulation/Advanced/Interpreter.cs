/*
 * Compiles a formula into postfix tokens with a shunting-yard pass, then evaluates them on a value
 * stack. InfixTransform sends operands straight to the output and holds operators and "(" on a
 * stack until precedence or a ")" releases them. Execute pushes literals, resolves each Reference
 * through the context at run time, and lets each Operator pop its operands. The conversion helpers
 * type values loosely, so an unreadable value counts as 0.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Cyrotor.Unity.Simulation.Advanced
{
    /// <summary>
    /// Reads formulas of the data (prerequisites, costs, AI parameters) into postfix tokens once, and runs them in a
    /// context.
    /// </summary>
    /// <remarks>
    /// A formula has numbers (2.5), texts ('Raze'), true and false, values $(Name) or $(Name.Property) that the context
    /// resolves, the operators || &amp;&amp; == != &lt; &lt;= &gt; &gt;= + - * / (by increasing precedence), unary - and
    /// parentheses. Arithmetic gives a float, comparisons and logic a bool; == and != compare texts when either side is
    /// one.
    /// </remarks>
    public static class Interpreter
    {
        /// <summary>
        /// Each operator here takes two operands, and higher precedence binds tighter, so "1 + 2 *
        /// 3" gives 7.
        /// </summary>
        private static readonly Dictionary<string, Operator> BinaryOperators = new Dictionary<string, Operator>
        {
            { "||", new Operator(1, 2, values => Interpreter.ToBool(values[0]) || Interpreter.ToBool(values[1])) },
            { "&&", new Operator(2, 2, values => Interpreter.ToBool(values[0]) && Interpreter.ToBool(values[1])) },
            { "==", new Operator(3, 2, values => Interpreter.AreEqual(values[0], values[1])) },
            { "!=", new Operator(3, 2, values => !Interpreter.AreEqual(values[0], values[1])) },
            { "<", new Operator(4, 2, values => Interpreter.ToFloat(values[0]) < Interpreter.ToFloat(values[1])) },
            { "<=", new Operator(4, 2, values => Interpreter.ToFloat(values[0]) <= Interpreter.ToFloat(values[1])) },
            { ">", new Operator(4, 2, values => Interpreter.ToFloat(values[0]) > Interpreter.ToFloat(values[1])) },
            { ">=", new Operator(4, 2, values => Interpreter.ToFloat(values[0]) >= Interpreter.ToFloat(values[1])) },
            { "+", new Operator(5, 2, values => Interpreter.ToFloat(values[0]) + Interpreter.ToFloat(values[1])) },
            { "-", new Operator(5, 2, values => Interpreter.ToFloat(values[0]) - Interpreter.ToFloat(values[1])) },
            { "*", new Operator(6, 2, values => Interpreter.ToFloat(values[0]) * Interpreter.ToFloat(values[1])) },
            { "/", new Operator(6, 2, values => Interpreter.ToFloat(values[0]) / Interpreter.ToFloat(values[1])) }
        };

        /// <summary>
        /// Unary minus outranks every binary operator, so "-2 * 3" negates 2 before multiplying.
        /// </summary>
        private static readonly Operator Negation = new Operator(7, 1, values => -Interpreter.ToFloat(values[0]));

        /// <summary>
        /// Reads an infix formula into postfix tokens; a formula that cannot be read throws a FormatException.
        /// </summary>
        public static object[] InfixTransform(string expression)
        {
            List<object> output = new List<object>();
            Stack<object> stack = new Stack<object>();
            string expressionText = expression ?? string.Empty;
            // True where an operand may start: at the beginning, after an operator or after "(";
            // it decides whether "-" negates or subtracts.
            bool expectOperand = true;
            int index = 0;
            while (index < expressionText.Length)
            {
                char character = expressionText[index];
                int start = index;
                // An operand start where an operator belongs, like the "x" of "3 x", is an error.
                bool isOperand = char.IsLetterOrDigit(character) || character == '.' || character == '\'' || character == '$';
                if (isOperand && !expectOperand)
                {
                    throw new FormatException(string.Format("'{0}': an operator is missing at {1}.", expressionText, index));
                }

                if (char.IsWhiteSpace(character))
                {
                    index++;
                }
                else if (char.IsDigit(character) || character == '.')
                {
                    // The longest run of digits and dots is one number, parsed with the invariant
                    // culture so the dot is always the decimal mark.
                    while (index < expressionText.Length && (char.IsDigit(expressionText[index]) || expressionText[index] == '.'))
                    {
                        index++;
                    }

                    output.Add(float.Parse(expressionText.Substring(start, index - start), CultureInfo.InvariantCulture));
                    expectOperand = false;
                }
                else if (character == '\'' || (character == '$' && index + 1 < expressionText.Length && expressionText[index + 1] == '('))
                {
                    // A text ends at the next quote and a value at the next ")"; there are no
                    // escapes.
                    char end = character == '\'' ? '\'' : ')';
                    index = expressionText.IndexOf(end, index + (character == '\'' ? 1 : 2));
                    if (index < 0)
                    {
                        throw new FormatException(string.Format("'{0}': '{1}' is not closed.", expressionText, character));
                    }

                    // For "$(City.Population)", skipping the two opener characters gives
                    // "City.Population".
                    string name = expressionText.Substring(start + (character == '\'' ? 1 : 2), index - start - (character == '\'' ? 1 : 2));
                    int dot = name.IndexOf('.');
                    // A value splits at its first dot into register City and property Population;
                    // "$(Population)" gets a null property.
                    output.Add(character == '\'' ? (object)name : new Reference(dot < 0 ? name : name.Substring(0, dot), dot < 0 ? null : name.Substring(dot + 1)));
                    index++;
                    expectOperand = false;
                }
                else if (char.IsLetter(character))
                {
                    // Only true and false are allowed as bare words; an unquoted Raze throws.
                    while (index < expressionText.Length && char.IsLetter(expressionText[index]))
                    {
                        index++;
                    }

                    string word = expressionText.Substring(start, index - start);
                    if (word != "true" && word != "false")
                    {
                        throw new FormatException(string.Format("'{0}': '{1}' is not known.", expressionText, word));
                    }

                    output.Add(word == "true");
                    expectOperand = false;
                }
                else if (character == '(')
                {
                    stack.Push("(");
                    index++;
                }
                else if (character == ')')
                {
                    // Flushes the operators inside the group, then requires the "(" marker beneath
                    // them; the pops stop at the marker because it is a string.
                    while (stack.Count > 0 && stack.Peek() is Operator)
                    {
                        output.Add(stack.Pop());
                    }

                    if (stack.Count == 0)
                    {
                        throw new FormatException(string.Format("'{0}': a parenthesis is not opened.", expressionText));
                    }

                    // The closed group counts as one operand.
                    stack.Pop();
                    index++;
                    expectOperand = false;
                }
                else
                {
                    // Two characters are taken only when they form a binary operator such as "<=",
                    // so a lone "=" or "!" is rejected below.
                    string symbol = index + 1 < expressionText.Length && Interpreter.BinaryOperators.ContainsKey(expressionText.Substring(index, 2)) ? expressionText.Substring(index, 2) : character.ToString();
                    Operator current;
                    // "-" where an operand is expected is negation, as in "2 * -3".
                    if (expectOperand && symbol == "-")
                    {
                        stack.Push(Interpreter.Negation);
                    }
                    else if (!expectOperand && Interpreter.BinaryOperators.TryGetValue(symbol, out current))
                    {
                        // Pops waiting operators of equal or higher precedence, making binary
                        // operators left-associative: "8 - 3 - 2" becomes 8 3 - 2 - and gives 3.
                        while (stack.Count > 0 && stack.Peek() is Operator && ((Operator)stack.Peek()).Precedence >= current.Precedence)
                        {
                            output.Add(stack.Pop());
                        }

                        stack.Push(current);
                    }
                    else
                    {
                        throw new FormatException(string.Format("'{0}': '{1}' is not expected at {2}.", expressionText, symbol, index));
                    }

                    index += symbol.Length;
                    expectOperand = true;
                }
            }

            // A trailing operator, as in "2 +", fails; an empty or all-space formula passes with
            // no tokens.
            if (expectOperand && output.Count + stack.Count > 0)
            {
                throw new FormatException(string.Format("'{0}': an operand is missing at the end.", expressionText));
            }

            // A "(" left on the stack was never closed; the remaining operators are output top
            // first.
            while (stack.Count > 0)
            {
                if (!(stack.Peek() is Operator))
                {
                    throw new FormatException(string.Format("'{0}': a parenthesis is not closed.", expressionText));
                }

                output.Add(stack.Pop());
            }

            return output.ToArray();
        }

        /// <summary>
        /// Runs postfix tokens in a context; an empty formula gives null.
        /// </summary>
        public static object Execute(object[] tokens, InterpreterContext context)
        {
            // References resolve at run time, so the same tokens run against any context.
            Stack<object> stack = new Stack<object>();
            foreach (object token in tokens)
            {
                Operator current = token as Operator;
                Reference reference = token as Reference;
                if (current != null)
                {
                    object[] values = new object[current.Arity];
                    // The right operand is on top, so filling from the end puts the left operand
                    // in values[0]: 8 3 - gives 5, not -5.
                    for (int index = current.Arity - 1; index >= 0; index--)
                    {
                        values[index] = stack.Pop();
                    }

                    stack.Push(current.Apply(values));
                }
                else if (reference != null)
                {
                    stack.Push(context.Resolve(reference.Name, reference.Property));
                }
                else
                {
                    stack.Push(token);
                }
            }

            // For "$(Population) >= 3", the tokens Reference, 3, >= leave one bool here.
            return stack.Count == 0 ? null : stack.Pop();
        }

        private static bool AreEqual(object left, object right)
        {
            // A string on either side compares both as invariant text, so 3 == '3' holds.
            if (left is string || right is string)
            {
                return Interpreter.ToText(left) == Interpreter.ToText(right);
            }

            // Two bools compare as bools; true == 1 compares as numbers and holds.
            return left is bool && right is bool ? (bool)left == (bool)right : Interpreter.ToFloat(left) == Interpreter.ToFloat(right);
        }

        private static string ToText(object value)
        {
            return value is float ? ((float)value).ToString(CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static float ToFloat(object value)
        {
            float number;
            if (value is string)
            {
                // A string that does not parse counts as 0, so 'Raze' + 1 gives 1.
                return float.TryParse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number : 0f;
            }

            // Null and other non-IConvertible values count as 0.
            return value is IConvertible ? Convert.ToSingle(value, CultureInfo.InvariantCulture) : 0f;
        }

        private static bool ToBool(object value)
        {
            // A nonzero number counts as true.
            return value is bool ? (bool)value : Interpreter.ToFloat(value) != 0f;
        }

        /// <summary>
        /// Tokens are told apart by type, from the "(" marker and from operand literals.
        /// </summary>
        private sealed class Operator
        {
            public Operator(int precedence, int arity, Func<object[], object> apply)
            {
                this.Precedence = precedence;
                this.Arity = arity;
                this.Apply = apply;
            }

            public int Precedence { get; private set; }

            public int Arity { get; private set; }

            public Func<object[], object> Apply { get; private set; }
        }

        /// <summary>
        /// Holds a value's name and optional property unresolved until Execute passes them to
        /// InterpreterContext.Resolve.
        /// </summary>
        private sealed class Reference
        {
            public Reference(string name, string property)
            {
                this.Name = name;
                this.Property = property;
            }

            public string Name { get; private set; }

            public string Property { get; private set; }
        }
    }
}
