/// <summary>
/// Holds a damage formula and a probability formula read from XML and evaluates them against an
/// interpreter context. Each setter keeps the source text and converts it to interpreter tokens at
/// once, so evaluation only executes the stored tokens. Both getters accept a float result, or a
/// string that parses as an invariant-culture float. Any other result logs a warning naming the
/// formula and yields 0.
/// </summary>
public class HitInfoGuiElement : Cyrotor.Unity.Gui.ExtendedGuiElement
{
	private string initialDamageFormula = string.Empty;
	private object[] probabilityDamageInterpreterTokens;
	private string initialProbabilityFormula = string.Empty;
	private object[] probabilityFormulaInterpreterTokens;

	[System.Xml.Serialization.XmlElementAttribute]
	public string DamageFormula
	{
		get
		{
			return this.initialDamageFormula;
		}

		set
		{
			this.initialDamageFormula = value;
			// Tokens are rebuilt on every assignment, so the text the getter returns and the
			// tokens that run stay in step.
			this.probabilityDamageInterpreterTokens = Cyrotor.Unity.Simulation.Advanced.Interpreter.InfixTransform(value);
		}
	}

	[System.Xml.Serialization.XmlElementAttribute]
	public string ProbabilityFormula
	{
		get
		{
			return this.initialProbabilityFormula;
		}

		set
		{
			this.initialProbabilityFormula = value;
			this.probabilityFormulaInterpreterTokens = Cyrotor.Unity.Simulation.Advanced.Interpreter.InfixTransform(value);
		}
	}

	public virtual float GetDamageValue(Cyrotor.Unity.Simulation.Advanced.InterpreterContext context)
	{
		object result = Cyrotor.Unity.Simulation.Advanced.Interpreter.Execute(this.probabilityDamageInterpreterTokens, context);
		// A string result such as "2.5" is parsed with the invariant culture, so the user's
		// culture settings do not change the value.
		if (result is string)
		{
			float value;
			if (float.TryParse(result as string, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out value))
			{
				result = value;
			}
		}

		if (result == null || (result is float) == false)
		{
			Cyrotor.Diagnostics.LogWarning("The interpreter has returned an invalid value ({1}), initial value was ({0}).", this.initialDamageFormula, result != null ? result.ToString() : "null");
			return 0f;
		}

		// Damage is rounded up, so 2.1 becomes 3; the probability value below is returned
		// unrounded.
		return UnityEngine.Mathf.Ceil((float)result);
	}

	public virtual float GetProbabilityValue(Cyrotor.Unity.Simulation.Advanced.InterpreterContext context)
	{
		object result = Cyrotor.Unity.Simulation.Advanced.Interpreter.Execute(this.probabilityFormulaInterpreterTokens, context);
		if (result is string)
		{
			float value;
			if (float.TryParse(result as string, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out value))
			{
				result = value;
			}
		}

		if (result == null || (result is float) == false)
		{
			Cyrotor.Diagnostics.LogWarning("The interpreter has returned an invalid value ({1}), initial value was ({0}).", this.initialProbabilityFormula, result != null ? result.ToString() : "null");
			return 0f;
		}

		return (float)result;
	}
}
