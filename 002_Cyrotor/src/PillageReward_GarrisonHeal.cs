/*
 * Grants garrison healing whose amount comes from a formula held as the element's XML text. The
 * formula is evaluated against the context given to ComputeReward.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Xml;

public class PillageReward_GarrisonHeal : PillageReward
{
	private string initialValue = string.Empty;

	private object[] interpreterTokens;

	[XmlText]
	public string XmlSerializableInterperterValue
	{
		get
		{
			return this.initialValue;
		}
		// Setting the text stores the raw formula for warnings and pre-transforms it into tokens.
		// Each evaluation then only needs to execute the tokens.
		set
		{
			this.initialValue = value;
			this.interpreterTokens = Interpreter.InfixTransform(value);
		}
	}

	public override IDroppable ComputeReward(Army army, InterpreterContext context)
	{
		return new DroppableGarrisonHeal(this.GetValue(context));
	}

	private float GetValue(InterpreterContext context)
	{
		if (context == null)
		{
			throw new ArgumentNullException("context");
		}
		// A string result is parsed with the invariant culture, so "12.5" becomes 12.5. Any result
		// that is not a float after that step, including other numeric types and null, logs a
		// warning and yields 0.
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
