/*
 * Computes a construction cost by evaluating a formula and feeding its result into a named
 * animation curve. The formula text is tokenized when assigned. Each GetValue overload executes
 * those tokens against a context and accepts a float or a numeric string. It then looks up the
 * curve by CurveReference in the AnimationCurve database, evaluates it with scaled axes and, when
 * Ceil is set, rounds up. An invalid formula result logs an error and returns 0, and a missing
 * curve logs an error and also yields 0.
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
public class CurveCustomConstructionCost : IConstructionCost, IBinarySerializable
{
	/// <summary>
	/// Tokens built from initialValue by the formula setter; every GetValue overload executes
	/// these, so they must be rebuilt whenever the text changes.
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
			// Setting the text also re-tokenizes it, which is why the private constructor and
			// Deserialize assign through this property rather than the field.
			this.initialValue = value;
			this.interpreterTokens = Interpreter.InfixTransform(value);
		}
	}

	[XmlAttribute]
	public string CurveReference { get; set; }

	[XmlAttribute]
	public float ScaleX { get; set; }

	[XmlAttribute]
	public float ScaleY { get; set; }

	[XmlAttribute]
	public bool Ceil { get; set; }

	[XmlAttribute]
	public bool Instant { get; set; }

	[XmlAttribute]
	public bool InstantOnCompletion { get; set; }

	public CurveCustomConstructionCost()
	{
		// Defaults are unscaled axes (1 and 1) with rounding up enabled.
		this.ScaleX = 1f;
		this.ScaleY = 1f;
		this.Ceil = true;
		this.Instant = false;
		this.InstantOnCompletion = false;
	}

	private CurveCustomConstructionCost(string resourceName, string xmlSerializableInterperterValue, string curveReference, float scaleX, float scaleY, bool ceil, bool instant, bool instantOnCompletion)
	{
		// Assigns through the string properties so the resource name is converted and the formula
		// is tokenized.
		this.XmlSerializableResourceName = resourceName;
		this.XmlSerializableInterperterValue = xmlSerializableInterperterValue;
		this.CurveReference = curveReference;
		this.ScaleX = scaleX;
		this.ScaleY = scaleY;
		this.Ceil = ceil;
		this.Instant = instant;
		this.InstantOnCompletion = instantOnCompletion;
	}

	public IConstructionCost Clone()
	{
		return new CurveCustomConstructionCost(this.ResourceName, this.XmlSerializableInterperterValue, this.CurveReference, this.ScaleX, this.ScaleY, this.Ceil, this.Instant, this.InstantOnCompletion);
	}

	public float GetValue()
	{
		// With no caller context the formula runs against a new simulation object with an empty
		// name, so anything it reads from the context comes from that empty object.
		SimulationObject context = new SimulationObject(StaticString.Empty);
		InterpreterContext interpreterContext = new InterpreterContext(context);
		object interpretedValue = Interpreter.Execute(this.interpreterTokens, interpreterContext);
		float parsedValue;
		// A string result is accepted if it parses as a float with the invariant culture, so "2.5"
		// becomes 2.5 regardless of the machine's locale.
		if (interpretedValue is string && float.TryParse((string)interpretedValue, NumberStyles.Any, CultureInfo.InvariantCulture, out parsedValue))
		{
			interpretedValue = parsedValue;
		}
		// Anything still not a float, such as null, an int or a non-numeric string, is logged as
		// an error together with the formula text and costs 0.
		if (interpretedValue == null || !(interpretedValue is float))
		{
			Diagnostics.LogError("The interpreter has returned an invalid value ({1}), initial value was ({0}).", new object[]
			{
				this.initialValue,
				(interpretedValue == null) ? "null" : interpretedValue.ToString()
			});
			return 0f;
		}
		AnimationCurve animationCurve = this.GetAnimationCurve();
		float time = (float)interpretedValue;
		float curveValue = this.EvaluateCurve(animationCurve, time, 0f);
		// With Ceil on, the curve output is rounded up with Math.Ceiling, so 3.2 becomes 4 while
		// 3.0 stays 3; with Ceil off it is returned unchanged.
		return (!this.Ceil) ? curveValue : ((float)Math.Ceiling((double)curveValue));
	}

	public float GetValue(SimulationObject simulationObject)
	{
		if (simulationObject == null)
		{
			throw new ArgumentNullException("simulationObject");
		}
		// Same steps as the parameterless overload, but the formula reads the given simulation
		// object.
		InterpreterContext interpreterContext = new InterpreterContext(simulationObject);
		object interpretedValue = Interpreter.Execute(this.interpreterTokens, interpreterContext);
		float parsedValue;
		if (interpretedValue is string && float.TryParse((string)interpretedValue, NumberStyles.Any, CultureInfo.InvariantCulture, out parsedValue))
		{
			interpretedValue = parsedValue;
		}
		if (interpretedValue == null || !(interpretedValue is float))
		{
			Diagnostics.LogError("The interpreter has returned an invalid value ({1}), initial value was ({0}).", new object[]
			{
				this.initialValue,
				(interpretedValue == null) ? "null" : interpretedValue.ToString()
			});
			return 0f;
		}
		AnimationCurve animationCurve = this.GetAnimationCurve();
		float time = (float)interpretedValue;
		float curveValue = this.EvaluateCurve(animationCurve, time, 0f);
		return (!this.Ceil) ? curveValue : ((float)Math.Ceiling((double)curveValue));
	}

	public float GetValue(InterpreterContext context)
	{
		if (context == null)
		{
			throw new ArgumentNullException("context");
		}
		// Executes against the caller's interpreter context directly instead of wrapping a
		// simulation object.
		object interpretedValue = Interpreter.Execute(this.interpreterTokens, context);
		float parsedValue;
		if (interpretedValue is string && float.TryParse((string)interpretedValue, NumberStyles.Any, CultureInfo.InvariantCulture, out parsedValue))
		{
			interpretedValue = parsedValue;
		}
		if (interpretedValue == null || !(interpretedValue is float))
		{
			Diagnostics.LogError("The interpreter has returned an invalid value ({1}), initial value was ({0}).", new object[]
			{
				this.initialValue,
				(interpretedValue == null) ? "null" : interpretedValue.ToString()
			});
			return 0f;
		}
		AnimationCurve animationCurve = this.GetAnimationCurve();
		float time = (float)interpretedValue;
		float curveValue = this.EvaluateCurve(animationCurve, time, 0f);
		return (!this.Ceil) ? curveValue : ((float)Math.Ceiling((double)curveValue));
	}

	/// <summary>
	/// Read order must match Serialize.
	/// </summary>
	public void Deserialize(BinaryReader reader)
	{
		this.XmlSerializableResourceName = reader.ReadString();
		this.XmlSerializableInterperterValue = reader.ReadString();
		this.CurveReference = reader.ReadString();
		this.ScaleX = reader.ReadSingle();
		this.ScaleY = reader.ReadSingle();
		this.Ceil = reader.ReadBoolean();
		this.Instant = reader.ReadBoolean();
		this.InstantOnCompletion = reader.ReadBoolean();
	}

	public void Serialize(BinaryWriter writer)
	{
		// Only the formula text is written, not the tokens; reading it back through the property
		// rebuilds them.
		writer.Write(this.XmlSerializableResourceName);
		writer.Write(this.XmlSerializableInterperterValue);
		writer.Write(this.CurveReference);
		writer.Write(this.ScaleX);
		writer.Write(this.ScaleY);
		writer.Write(this.Ceil);
		writer.Write(this.Instant);
		writer.Write(this.InstantOnCompletion);
	}

	private AnimationCurve GetAnimationCurve()
	{
		// Returns null after logging when CurveReference is empty or is not found in the database;
		// EvaluateCurve turns a null curve into its default value.
		if (string.IsNullOrEmpty(this.CurveReference))
		{
			Diagnostics.LogError("CurveReference is null or empty.");
			return null;
		}
		IDatabase<AnimationCurve> database = Databases.GetDatabase<AnimationCurve>(false);
		AnimationCurve result;
		if (database.TryGetValue(this.CurveReference, out result))
		{
			return result;
		}
		Diagnostics.LogError("Could not retrieve the animation curve {0} in database.", new object[]
		{
			this.CurveReference
		});
		return null;
	}

	private float EvaluateCurve(AnimationCurve curve, float time, float defaultValue)
	{
		if (curve == null)
		{
			return defaultValue;
		}
		// Callers pass 0 as defaultValue, so a missing curve gives 0, which stays 0 after ceiling.
		return curve.EvaluateWithScaledAxis(time, this.ScaleX, this.ScaleY);
	}
}
