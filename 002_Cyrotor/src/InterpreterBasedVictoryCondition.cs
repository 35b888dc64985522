using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation.Advanced;

/// <summary>
/// Met by an empire when the condition's expression (its Condition element) holds on the empire's
/// simulation object, with the turn ("Turn") and the condition's progression variables registered
/// under their names. Evaluated with the empire, the game and the turn.
/// </summary>
public class InterpreterBasedVictoryCondition : VictoryCondition
{
	private object[] compiledExpression;

	private string expression = string.Empty;

	[XmlElement("Condition")]
	public string XmlSerializableInterperterExpression
	{
		get
		{
			return this.expression;
		}
		set
		{
			this.expression = value;
			this.compiledExpression = Interpreter.InfixTransform(value);
		}
	}

	public override bool Evaluate(params object[] parameters)
	{
		global::Empire empire = (parameters != null && parameters.Length > 0) ? parameters[0] as global::Empire : null;
		int turn = (parameters != null && parameters.Length > 2 && parameters[2] is int) ? (int)parameters[2] : 0;
		if (empire == null || this.compiledExpression == null)
		{
			return false;
		}

		MajorEmpire.VictoryConditionStatus status;
		InterpreterContext context = VictoryManager.CreateInterpreterContext(this, empire, turn, out status);
		object result = Interpreter.Execute(this.compiledExpression, context);
		try
		{
			return (bool)Convert.ChangeType(result, typeof(bool));
		}
		catch (Exception)
		{
			Diagnostics.LogError("Expression does not evaluate to a boolean value (expression: '{0}').", new object[]
			{
				this.expression
			});
			return false;
		}
	}
}
