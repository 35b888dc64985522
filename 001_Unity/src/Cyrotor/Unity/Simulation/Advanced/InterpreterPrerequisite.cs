/*
 * Wraps one formula as a prerequisite. The formula is tokenized as soon as it is set, and each
 * Check runs the stored tokens against an interpreter context.
 */
namespace Cyrotor.Unity.Simulation.Advanced
{
	using System;

	/// <summary>
	/// Holds when its formula, run by the Interpreter against the context, gives true (or a
	/// number other than 0). Inverted flips the result.
	/// </summary>
	public class InterpreterPrerequisite : Prerequisite
	{
		private string expression;

		private object[] tokens;

		/// <summary>
		/// The parameterless constructor lets XmlSerializer create the instance before it sets the
		/// expression from the element text.
		/// </summary>
		public InterpreterPrerequisite()
		{
		}

		public InterpreterPrerequisite(string expression, bool inverted, params string[] flags) : base(inverted, flags)
		{
			// Assigns through the property so that the tokens are built at the same moment.
			this.XmlSerializableExpression = expression;
		}

		public object[] Tokens
		{
			get
			{
				return this.tokens;
			}
		}

		[System.Xml.Serialization.XmlText]
		public string XmlSerializableExpression
		{
			get
			{
				return this.expression ?? string.Empty;
			}

			set
			{
				this.expression = value;
				// Malformed formulas throw FormatException here, when data is loaded, rather than
				// at the first check. Null or empty text gives no tokens.
				this.tokens = Interpreter.InfixTransform(value);
			}
		}

		public override bool Check(SimulationObject simulationObject)
		{
			if (simulationObject == null)
			{
				throw new ArgumentNullException("simulationObject");
			}

			// The session provides a context for the object and is disposed as soon as the check
			// returns.
			using (InterpreterContext.InterpreterSession session = new InterpreterContext.InterpreterSession(simulationObject))
			{
				return this.Check(session.Context);
			}
		}

		public override bool Check(InterpreterContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}

			// An empty formula counts as false before inversion, so an inverted empty prerequisite
			// holds.
			bool valid = this.tokens != null && this.tokens.Length > 0 && Interpreter.ToBool(Interpreter.Execute(this.tokens, context));
			return this.Inverted ? !valid : valid;
		}

		public override string ToString()
		{
			return this.XmlSerializableExpression;
		}
	}
}
