/*
 * Computes a construction cost by executing a formula with the interpreter and returning its float
 * result directly. The formula text is tokenized when assigned through its string property. Each
 * GetValue overload runs those tokens against a context: a new empty simulation object, a given
 * simulation object, or a caller's interpreter context. A numeric string result is parsed with the
 * invariant culture; any other non-float result logs a warning and returns 0.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
public class CustomConstructionCost : IConstructionCost, IBinarySerializable
{
	/// <summary>
	/// Tokens rebuilt by the formula setter; GetValue executes whatever is stored here, so they
	/// must be kept in step with initialValue.
	/// </summary>
	private object[] interpreterTokens;

	private string initialValue = string.Empty;

	[XmlIgnore]
	public StaticString ResourceName { get; private set; }

	[XmlAttribute(AttributeName = "ResourceName")]
	public string XmlSerializableResourceName
	{
		get
		{
			return this.ResourceName;
		}
		set
		{
			this.ResourceName = value;
		}
	}

	[XmlText]
	public string XmlSerializableInterperterValue
	{
		get
		{
			return this.initialValue;
		}
		set
		{
			// The text is what gets serialized and cloned, while the tokens are what get executed,
			// so both are set together.
			this.initialValue = value;
			this.interpreterTokens = Interpreter.InfixTransform(value);
		}
	}

	[XmlAttribute]
	public bool Instant { get; set; }

	[XmlAttribute]
	public bool InstantOnCompletion { get; set; }

	public CustomConstructionCost()
	{
		this.Instant = false;
		this.InstantOnCompletion = false;
	}

	private CustomConstructionCost(StaticString resourceName, string xmlSerializableInterperterValue, bool instant, bool instantOnCompletion)
	{
		this.ResourceName = resourceName;
		// Goes through the property so the clone's tokens are rebuilt from the same formula text.
		this.XmlSerializableInterperterValue = xmlSerializableInterperterValue;
		this.Instant = instant;
		this.InstantOnCompletion = instantOnCompletion;
	}

	public IConstructionCost Clone()
	{
		return new CustomConstructionCost(this.ResourceName, this.XmlSerializableInterperterValue, this.Instant, this.InstantOnCompletion);
	}

	public float GetValue()
	{
		SimulationObject context = new SimulationObject(StaticString.Empty);
		InterpreterContext interpreterContext = new InterpreterContext(context);
		object result = Interpreter.Execute(this.interpreterTokens, interpreterContext);
		float parsedValue;
		if (result is string && float.TryParse((string)result, NumberStyles.Any, CultureInfo.InvariantCulture, out parsedValue))
		{
			result = parsedValue;
		}
		// A bad result is only a warning here, unlike the curve-based cost; an int result also
		// fails the float check and costs 0.
		if (result == null || !(result is float))
		{
			Diagnostics.LogWarning("The interpreter has returned an invalid value ({1}), initial value was ({0}).", new object[]
			{
				this.initialValue,
				(result == null) ? "null" : result.ToString()
			});
			return 0f;
		}
		// The float is returned as is, with no curve, rounding or clamping: a formula giving 12.5
		// costs 12.5.
		return (float)result;
	}

	public float GetValue(SimulationObject simulationObject)
	{
		if (simulationObject == null)
		{
			throw new ArgumentNullException("simulationObject");
		}
		// A new interpreter context wraps the simulation object on each call.
		InterpreterContext context = new InterpreterContext(simulationObject);
		object result = Interpreter.Execute(this.interpreterTokens, context);
		float parsedValue;
		if (result is string && float.TryParse((string)result, NumberStyles.Any, CultureInfo.InvariantCulture, out parsedValue))
		{
			result = parsedValue;
		}
		if (result == null || !(result is float))
		{
			Diagnostics.LogWarning("The interpreter has returned an invalid value ({1}), initial value was ({0}).", new object[]
			{
				this.initialValue,
				(result == null) ? "null" : result.ToString()
			});
			return 0f;
		}
		return (float)result;
	}

	public float GetValue(InterpreterContext context)
	{
		if (context == null)
		{
			throw new ArgumentNullException("context");
		}
		object result = Interpreter.Execute(this.interpreterTokens, context);
		float parsedValue;
		if (result is string && float.TryParse((string)result, NumberStyles.Any, CultureInfo.InvariantCulture, out parsedValue))
		{
			result = parsedValue;
		}
		if (result == null || !(result is float))
		{
			Diagnostics.LogWarning("The interpreter has returned an invalid value ({1}), initial value was ({0}).", new object[]
			{
				this.initialValue,
				(result == null) ? "null" : result.ToString()
			});
			return 0f;
		}
		return (float)result;
	}

	/// <summary>
	/// Read order must match Serialize: Instant, InstantOnCompletion, resource name, then formula.
	/// The formula setter rebuilds the tokens.
	/// </summary>
	public void Deserialize(BinaryReader reader)
	{
		this.Instant = reader.ReadBoolean();
		this.InstantOnCompletion = reader.ReadBoolean();
		this.XmlSerializableResourceName = reader.ReadString();
		this.XmlSerializableInterperterValue = reader.ReadString();
	}

	public void Serialize(BinaryWriter writer)
	{
		writer.Write(this.Instant);
		writer.Write(this.InstantOnCompletion);
		writer.Write(this.XmlSerializableResourceName);
		writer.Write(this.XmlSerializableInterperterValue);
	}
}
