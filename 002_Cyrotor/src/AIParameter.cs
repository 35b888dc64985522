/*
 * Evaluates an expression read as XML text against a simulation object and returns a float; the
 * nested AIModifier pairs a name with a fixed value for XML serialization.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

public class AIParameter
{
	[XmlAttribute]
	public string Name { get; set; }

	[XmlText]
	public string XmlSerializableInterperterValue
	{
		get
		{
			return this.initialValue;
		}
		// Tokenizes on each assignment, so deserialization prepares the expression once and
		// GetValue only executes it.
		set
		{
			this.initialValue = value;
			this.interpreterTokens = Interpreter.InfixTransform(value);
		}
	}

	public float GetValue(SimulationObject contextSimulationObject)
	{
		if (contextSimulationObject == null)
		{
			throw new ArgumentNullException("contextSimulationObject");
		}
		InterpreterContext interpreterContext = new InterpreterContext(contextSimulationObject);
		object result = Interpreter.Execute(this.interpreterTokens, interpreterContext);
		float parsedValue;
		// A string result is parsed with the current culture. Any result that is still not a
		// float, such as null or a boxed integer, logs a warning and yields 0.
		if (result is string && float.TryParse((string)result, out parsedValue))
		{
			result = parsedValue;
		}
		if (result == null || !(result is float))
		{
			Diagnostics.LogWarning("The interpreter has return a null value. InitialValue={0}.", new object[]
			{
				this.initialValue
			});
			return 0f;
		}
		return (float)result;
	}

	private object[] interpreterTokens;

	private string initialValue = string.Empty;

	public class AIModifier
	{
		public AIModifier()
		{
		}

		public AIModifier(StaticString name, float value)
		{
			this.Name = name;
			this.Value = value;
		}

		[XmlIgnore]
		public StaticString Name { get; set; }

		[XmlAttribute]
		public float Value { get; set; }

		/// <summary>
		/// The serializer ignores Name, so this string property carries it as the Name attribute
		/// and converts to and from StaticString.
		/// </summary>
		[XmlAttribute("Name")]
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
	}
}
