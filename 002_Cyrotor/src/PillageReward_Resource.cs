/*
 * Grants an amount of a named resource from pillaging. The amount comes from a formula in the
 * element's XML text, evaluated against the given context.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Xml;

public class PillageReward_Resource : PillageReward
{
	private string initialValue = string.Empty;

	private object[] interpreterTokens;

	[XmlIgnore]
	public StaticString ResourceName { get; set; }

	[XmlText]
	public string XmlSerializableInterperterValue
	{
		get
		{
			return this.initialValue;
		}
		set
		{
			this.initialValue = value;
			this.interpreterTokens = Interpreter.InfixTransform(value);
		}
	}

	/// <summary>
	/// ResourceName is written to XML as a plain attribute string and converted back to a
	/// StaticString on read.
	/// </summary>
	[XmlAttribute("ResourceName")]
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

	public override IDroppable ComputeReward(Army army, InterpreterContext context)
	{
		// The cast to int truncates toward zero, so 7.9 grants 7 and -2.5 gives -2.
		return new DroppableResource(this.ResourceName, (int)this.GetValue(context));
	}

	private float GetValue(InterpreterContext context)
	{
		if (context == null)
		{
			throw new ArgumentNullException("context");
		}
		// A string result is parsed with the invariant culture. Any result that is not a float
		// after that step, or that is null, logs a warning and yields 0.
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
				(result != null) ? result.ToString() : "null"
			});
			return 0f;
		}
		return (float)result;
	}
}
