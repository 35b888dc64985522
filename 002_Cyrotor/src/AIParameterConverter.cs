using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation.Advanced;

/// <summary>
/// Data table entry, keyed by the name of an AI parameter, that converts the parameter's value
/// into other AI parameters: each conversion is an interpreter expression evaluated where the
/// evaluator has registered the input value as "Input" (for example "$(Input) * 0.5").
/// </summary>
public class AIParameterConverter : IDatatableElement
{
	[XmlElement(ElementName = "ToAIParameter", Type = typeof(AIParameterConverter.ToAIParameter))]
	public AIParameterConverter.ToAIParameter[] ToAIParameters { get; set; }

	[XmlIgnore]
	public StaticString Name { get; private set; }

	[XmlAttribute(AttributeName = "Name")]
	public string XmlSerializableName
	{
		get
		{
			return this.Name;
		}
		set
		{
			this.Name = value;
		}
	}

	/// <summary>
	/// One conversion: the AI parameter it feeds and the expression that gives its value.
	/// </summary>
	public class ToAIParameter : IAIParameterConverter<InterpreterContext>
	{
		private string expression = string.Empty;

		private object[] interpreterTokens;

		[XmlIgnore]
		public StaticString OutputAIParameterName { get; private set; }

		[XmlAttribute(AttributeName = "AIParameter")]
		public string XmlSerializableOutputAIParameterName
		{
			get
			{
				return this.OutputAIParameterName;
			}
			set
			{
				this.OutputAIParameterName = value;
			}
		}

		/// <summary>
		/// The expression is tokenised once here, so GetValue only executes the cached tokens.
		/// </summary>
		[XmlText]
		public string Expression
		{
			get
			{
				return this.expression;
			}
			set
			{
				this.expression = value ?? string.Empty;
				this.interpreterTokens = Interpreter.InfixTransform(this.expression);
			}
		}

		/// <summary>
		/// A result that is not a float (or a string that parses as one) is logged and read as 0.
		/// </summary>
		public float GetValue(InterpreterContext context)
		{
			if (this.interpreterTokens == null)
			{
				return 0f;
			}

			object result = Interpreter.Execute(this.interpreterTokens, context);
			float value;
			if (result is string && float.TryParse((string)result, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
			{
				return value;
			}

			if (!(result is float))
			{
				Diagnostics.LogError("The conversion {0} of the AI parameter into {1} is not a float value.", this.expression, this.OutputAIParameterName);
				return 0f;
			}

			return (float)result;
		}

		public override string ToString()
		{
			return string.Format("{0} = {1}", this.OutputAIParameterName, this.expression);
		}
	}
}
