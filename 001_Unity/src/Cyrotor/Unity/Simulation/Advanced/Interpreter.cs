/*
 * Compiles each formula once into postfix tokens and evaluates those tokens many times.
 * InfixTransform scans the text with the shunting-yard method, hands '$' escapes to
 * ParseEscapeSequence and operator symbols to ReadOperator, and orders operators by the
 * precedences table. Execute walks the tokens over the context's stack. It resolves Variable and
 * Function tokens only at that moment and applies operators through Apply. ToBool and ToFloat are
 * the coercions every operator goes through, so null, non-numeric and non-convertible values act
 * as 0 or false.
 */
namespace Cyrotor.Unity.Simulation.Advanced
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Text;

	/// <summary>
	/// Evaluates the formulas of the data against an InterpreterContext. A formula is written
	/// infix ("$(Food) * 2 >= 10 && !$Path(../ClassEmpire)") and turned once into postfix tokens
	/// by InfixTransform; Execute runs them. Operands are numbers, "true"/"false", variables
	/// "$(Name)" (a register of the context, else the property Name of its object) and functions
	/// "$Property(Name)" or "$Property(Path:Name)" (the property of the first object the path
	/// leads to), "$Count(Path)" (how many objects it leads to) and "$Path(Path)" (whether the
	/// context's object satisfies it). Comparisons and logic give bools; arithmetic gives floats,
	/// with true as 1 and false as 0.
	/// </summary>
	public static class Interpreter
	{
		/// <summary>
		/// A higher number binds tighter. "neg" is the token for unary minus and never appears in
		/// the text. For example, "1 + 2 * 3" becomes 1 2 3 * +.
		/// </summary>
		private static readonly Dictionary<string, int> precedences = new Dictionary<string, int>
		{
			{ "||", 1 },
			{ "&&", 2 },
			{ "==", 3 },
			{ "!=", 3 },
			{ "<", 4 },
			{ "<=", 4 },
			{ ">", 4 },
			{ ">=", 4 },
			{ "+", 5 },
			{ "-", 5 },
			{ "*", 6 },
			{ "/", 6 },
			{ "%", 6 },
			{ "^", 7 },
			{ "!", 8 },
			{ "neg", 8 },
		};

		/// <summary>
		/// Only looks for any '$' at or after start. It does not check that a valid sequence
		/// follows.
		/// </summary>
		public static bool HasEscapeSequence(string expression, int start)
		{
			return expression != null && start >= 0 && start < expression.Length && expression.IndexOf('$', start) >= 0;
		}

		/// <summary>
		/// Reads the escape sequence that starts at end (on its "$") and moves end past it.
		/// Returns a Variable, a Function, or null when the text is no escape sequence.
		/// </summary>
		public static object ParseEscapeSequence(string expression, ref int end)
		{
			// On a bad start, end jumps to the end of the text (0 for null), so a caller looping
			// on end never stalls.
			if (expression == null || end < 0 || end >= expression.Length || expression[end] != '$')
			{
				end = expression == null ? 0 : expression.Length;
				return null;
			}

			int index = end + 1;
			int nameStart = index;
			// The name may be empty, which is how "$(Key)" is told apart from "$Name(...)".
			while (index < expression.Length && (char.IsLetterOrDigit(expression[index]) || expression[index] == '_'))
			{
				index++;
			}

			string name = expression.Substring(nameStart, index - nameStart);
			// A '$' plus a name with no '(' is not a sequence. end stops after the name.
			if (index >= expression.Length || expression[index] != '(')
			{
				end = index;
				return null;
			}

			// Depth counting starts on the opening '(' itself, so nested parentheses inside the
			// argument are kept whole.
			int depth = 0;
			int argumentStart = index + 1;
			for (; index < expression.Length; index++)
			{
				if (expression[index] == '(')
				{
					depth++;
				}
				else if (expression[index] == ')')
				{
					depth--;
					if (depth == 0)
					{
						break;
					}
				}
			}

			// If the parentheses never close, the rest of the text is consumed and null is
			// returned.
			if (depth != 0)
			{
				end = expression.Length;
				return null;
			}

			// The argument is the trimmed text between the outer parentheses. For example,
			// "$Path(../ClassEmpire)" gives name "Path" and argument "../ClassEmpire".
			string argument = expression.Substring(argumentStart, index - argumentStart).Trim();
			end = index + 1;
			if (name.Length == 0)
			{
				return new Variable(argument);
			}

			return new Function(name, argument);
		}

		/// <summary>
		/// Returns operands (float, bool, Variable, Function) and operator strings in postfix
		/// order. Null or empty text gives an empty array. Malformed text throws FormatException.
		/// </summary>
		public static object[] InfixTransform(string expression)
		{
			List<object> output = new List<object>();
			Stack<string> operators = new Stack<string>();
			if (string.IsNullOrEmpty(expression))
			{
				return output.ToArray();
			}

			// Tracks whether the next token is in operand position. This decides whether '-', '+'
			// and '!' are read as unary.
			bool expectOperand = true;
			int index = 0;
			while (index < expression.Length)
			{
				char character = expression[index];
				if (char.IsWhiteSpace(character))
				{
					index++;
					continue;
				}

				if (character == '$')
				{
					int end = index;
					object sequence = Interpreter.ParseEscapeSequence(expression, ref end);
					if (sequence == null)
					{
						throw new FormatException(string.Format("Invalid escape sequence at {0} in '{1}'.", index, expression));
					}

					output.Add(sequence);
					index = end;
					expectOperand = false;
					continue;
				}

				// A number is a run of digits and dots, and it may start with '.' when a digit
				// follows, as in ".5".
				if (char.IsDigit(character) || (character == '.' && index + 1 < expression.Length && char.IsDigit(expression[index + 1])))
				{
					int start = index;
					while (index < expression.Length && (char.IsDigit(expression[index]) || expression[index] == '.'))
					{
						index++;
					}

					// The invariant culture means '.' is always the decimal point. A ',' is not
					// part of any number or operator and throws below.
					output.Add(float.Parse(expression.Substring(start, index - start), CultureInfo.InvariantCulture));
					expectOperand = false;
					continue;
				}

				if (char.IsLetter(character))
				{
					int start = index;
					while (index < expression.Length && (char.IsLetterOrDigit(expression[index]) || expression[index] == '_'))
					{
						index++;
					}

					string word = expression.Substring(start, index - start);
					bool booleanValue;
					// bool.TryParse ignores case, so "True" and "false" both become bool
					// constants.
					if (bool.TryParse(word, out booleanValue))
					{
						output.Add(booleanValue);
					}
					else
					{
						// Any other bare word is a Variable, so "Food" evaluates the same way as
						// "$(Food)".
						output.Add(new Variable(word));
					}

					expectOperand = false;
					continue;
				}

				if (character == '(')
				{
					operators.Push("(");
					index++;
					expectOperand = true;
					continue;
				}

				// Pops operators back to the matching '(' and discards the '(' itself. A ')' with
				// no matching '(' throws.
				if (character == ')')
				{
					while (operators.Count > 0 && operators.Peek() != "(")
					{
						output.Add(operators.Pop());
					}

					if (operators.Count == 0)
					{
						throw new FormatException(string.Format("Unbalanced parenthesis in '{0}'.", expression));
					}

					operators.Pop();
					index++;
					expectOperand = false;
					continue;
				}

				// Operators are recognized only by ReadOperator. A lone '&' or '=' returns null
				// and throws.
				string op = Interpreter.ReadOperator(expression, index);
				if (op == null)
				{
					throw new FormatException(string.Format("Unexpected character '{0}' in '{1}'.", character, expression));
				}

				index += op.Length;
				// In operand position, '-' becomes "neg", '+' is dropped, '!' stays unary, and
				// every other operator is an error.
				if (expectOperand)
				{
					if (op == "-")
					{
						op = "neg";
					}
					else if (op == "+")
					{
						// The index has already advanced, and expectOperand stays true, so "+5"
						// reads as 5.
						continue;
					}
					else if (op != "!")
					{
						throw new FormatException(string.Format("Missing operand before '{0}' in '{1}'.", op, expression));
					}
				}

				// Pops operators that bind tighter, and equal ones unless the new operator is
				// right-associative. For example, "2 ^ 3 ^ 2" keeps both '^' and gives 2^(3^2) =
				// 512.
				bool rightAssociative = op == "^" || op == "!" || op == "neg";
				while (operators.Count > 0 && operators.Peek() != "(")
				{
					int top = Interpreter.precedences[operators.Peek()];
					int current = Interpreter.precedences[op];
					if (top > current || (top == current && !rightAssociative))
					{
						output.Add(operators.Pop());
					}
					else
					{
						break;
					}
				}

				operators.Push(op);
				expectOperand = true;
			}

			// Flushes the remaining operators. A leftover '(' means a parenthesis was never
			// closed.
			while (operators.Count > 0)
			{
				string op = operators.Pop();
				if (op == "(")
				{
					throw new FormatException(string.Format("Unbalanced parenthesis in '{0}'.", expression));
				}

				output.Add(op);
			}

			return output.ToArray();
		}

		/// <summary>
		/// Returns the last value the formula leaves on the stack, or null for no tokens or no
		/// result.
		/// </summary>
		public static object Execute(object[] tokens, InterpreterContext context)
		{
			if (tokens == null || tokens.Length == 0)
			{
				return null;
			}

			// Reuses the context's stack when there is one. depth records what was on it before
			// this run.
			Stack<object> stack = context != null ? context.Stack : new Stack<object>();
			int depth = stack.Count;
			try
			{
				for (int index = 0; index < tokens.Length; index++)
				{
					object token = tokens[index];
					string op = token as string;
					if (op == null)
					{
						stack.Push(Interpreter.EvaluateOperand(token, context));
						continue;
					}

					if (op == "!" || op == "neg")
					{
						object operand = stack.Pop();
						// "!" coerces its operand with ToBool and "neg" with ToFloat, so "-true"
						// gives -1.
						stack.Push(op == "!" ? !Interpreter.ToBool(operand) : -Interpreter.ToFloat(operand));
						continue;
					}

					// The right operand was pushed last, so it is popped first.
					object right = stack.Pop();
					object left = stack.Pop();
					stack.Push(Interpreter.Apply(op, left, right));
				}

				return stack.Count > depth ? stack.Pop() : null;
			}
			finally
			{
				// Pops everything above depth, even when an operator or evaluation throws, so a
				// shared context stack is left as it was found.
				while (stack.Count > depth)
				{
					stack.Pop();
				}
			}
		}

		/// <summary>
		/// Non-bool values are true when their float value is non-zero, so null and non-numeric
		/// strings are false.
		/// </summary>
		internal static bool ToBool(object value)
		{
			if (value is bool)
			{
				return (bool)value;
			}

			return Interpreter.ToFloat(value) != 0f;
		}

		/// <summary>
		/// Null is 0, a bool is 1 or 0, and IConvertible values are converted with the invariant
		/// culture. Anything else is 0.
		/// </summary>
		internal static float ToFloat(object value)
		{
			if (value == null)
			{
				return 0f;
			}

			if (value is bool)
			{
				return (bool)value ? 1f : 0f;
			}

			if (value is IConvertible)
			{
				try
				{
					return Convert.ToSingle(value, CultureInfo.InvariantCulture);
				}
				catch (FormatException)
				{
					return 0f;
				}
			}

			return 0f;
		}

		private static object Apply(string op, object left, object right)
		{
			switch (op)
			{
				case "||":
					// Both operands were evaluated before Apply runs, so "&&" and "||" never skip
					// evaluating a side.
					return Interpreter.ToBool(left) || Interpreter.ToBool(right);
				case "&&":
					return Interpreter.ToBool(left) && Interpreter.ToBool(right);
				case "==":
					// Equality compares as floats, so true == 1 holds and a null variable equals
					// 0.
					return Interpreter.ToFloat(left) == Interpreter.ToFloat(right);
				case "!=":
					return Interpreter.ToFloat(left) != Interpreter.ToFloat(right);
				case "<":
					return Interpreter.ToFloat(left) < Interpreter.ToFloat(right);
				case "<=":
					return Interpreter.ToFloat(left) <= Interpreter.ToFloat(right);
				case ">":
					return Interpreter.ToFloat(left) > Interpreter.ToFloat(right);
				case ">=":
					return Interpreter.ToFloat(left) >= Interpreter.ToFloat(right);
				case "+":
					return Interpreter.ToFloat(left) + Interpreter.ToFloat(right);
				case "-":
					return Interpreter.ToFloat(left) - Interpreter.ToFloat(right);
				case "*":
					return Interpreter.ToFloat(left) * Interpreter.ToFloat(right);
				case "/":
					// Division and modulo by 0 give 0, not infinity or NaN.
					float divisor = Interpreter.ToFloat(right);
					return divisor == 0f ? 0f : Interpreter.ToFloat(left) / divisor;
				case "%":
					float modulus = Interpreter.ToFloat(right);
					return modulus == 0f ? 0f : Interpreter.ToFloat(left) % modulus;
				case "^":
					// Math.Pow works in double, and the result is narrowed back to float.
					return (float)Math.Pow(Interpreter.ToFloat(left), Interpreter.ToFloat(right));
				default:
					throw new InvalidOperationException(string.Format("Unknown operator '{0}'.", op));
			}
		}

		/// <summary>
		/// Constants are returned unchanged, while variables and functions are looked up on every
		/// execution.
		/// </summary>
		private static object EvaluateOperand(object token, InterpreterContext context)
		{
			Function function = token as Function;
			if (function != null)
			{
				return function.Evaluate(context);
			}

			Variable variable = token as Variable;
			if (variable != null)
			{
				return variable.Evaluate(context);
			}

			return token;
		}

		/// <summary>
		/// Tries two-character operators first, so "&lt;=" is not split into "&lt;" and "=". The
		/// length check keeps the pair read inside the text.
		/// </summary>
		private static string ReadOperator(string expression, int index)
		{
			if (index + 1 < expression.Length)
			{
				string pair = expression.Substring(index, 2);
				if (pair == "&&" || pair == "||" || pair == "==" || pair == "!=" || pair == "<=" || pair == ">=")
				{
					return pair;
				}
			}

			// Single characters are matched against the precedence table. The "neg" key is three
			// characters long and so never matches here.
			string single = expression.Substring(index, 1);
			if (Interpreter.precedences.ContainsKey(single))
			{
				return single;
			}

			return null;
		}

		/// <summary>
		/// "$(Key)": a register of the context, else the property Key of the context's object.
		/// </summary>
		public class Variable
		{
			public Variable(string key)
			{
				this.Key = key;
			}

			public string Key { get; private set; }

			/// <summary>
			/// A null context, or a key found neither in the registers nor as a property, gives
			/// null, which the operators treat as 0.
			/// </summary>
			public object Evaluate(InterpreterContext context)
			{
				if (context == null)
				{
					return null;
				}

				// A register with the same name hides the object's property.
				if (context.Contains(this.Key))
				{
					return context.Get(this.Key);
				}

				if (context.SimulationObject != null)
				{
					SimulationProperty property = context.SimulationObject.GetProperty(new StaticString(this.Key));
					if (property != null)
					{
						return property.Value;
					}
				}

				return null;
			}

			public override string ToString()
			{
				return "$(" + this.Key + ")";
			}
		}

		/// <summary>
		/// "$Name(Argument)", evaluated against the context's object.
		/// </summary>
		public class Function
		{
			public Function(string name, string argument)
			{
				this.Name = name;
				// A null argument is stored as an empty string, so the argument handling below
				// never sees null.
				this.Argument = argument ?? string.Empty;
			}

			public string Argument { get; private set; }

			public string Name { get; private set; }

			/// <summary>
			/// Unknown names are logged and give null instead of throwing, so the formula still
			/// runs.
			/// </summary>
			public object Evaluate(InterpreterContext context)
			{
				SimulationObject simulationObject = context != null ? context.SimulationObject : null;
				switch (this.Name)
				{
					case "Property":
						return this.EvaluateProperty(simulationObject);
					case "Count":
						// With no object, the count is 0.
						return simulationObject == null ? 0f : new SimulationPath(this.Argument).CountValidatedObjects(simulationObject);
					case "Path":
						// With no object, the result is false.
						return simulationObject != null && new SimulationPath(this.Argument).IsSimulationObjectValid(simulationObject);
					default:
						Diagnostics.LogError("Unknown interpreter function '{0}'.", this.Name);
						return null;
				}
			}

			public override string ToString()
			{
				StringBuilder builder = new StringBuilder();
				builder.Append('$').Append(this.Name).Append('(').Append(this.Argument).Append(')');
				return builder.ToString();
			}

			private object EvaluateProperty(SimulationObject simulationObject)
			{
				if (simulationObject == null)
				{
					return null;
				}

				// Splits at the last ':'. For example, "../ClassEmpire:Food" reads Food from the
				// first object the path leads to, and a plain "Food" reads it from the context's
				// own object.
				int separator = this.Argument.LastIndexOf(':');
				if (separator < 0)
				{
					SimulationProperty property = simulationObject.GetProperty(new StaticString(this.Argument));
					return property == null ? null : property.Value;
				}

				StaticString propertyName = new StaticString(this.Argument.Substring(separator + 1).Trim());
				SimulationObject target = new SimulationPath(this.Argument.Substring(0, separator).Trim()).FindFirstValidatedObject(simulationObject);
				if (target == null)
				{
					return null;
				}

				SimulationProperty targetProperty = target.GetProperty(propertyName);
				return targetProperty == null ? null : targetProperty.Value;
			}
		}
	}
}
