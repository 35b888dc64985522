/*
 * Computes a statistic by running an interpreter expression against a context built from the given
 * simulation object. The expression is compiled when the XML text is set.
 */
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Xml.Serialization;

public class InterpreterBasedGameStatisticDefinition : GameStatisticDefinition
{
    private object[] compiledExpression;
    private string expression = string.Empty;

    public InterpreterBasedGameStatisticDefinition()
    {}

    [XmlText]
    public string XmlSerializableInterperterExpression
    {
        get
        {
            return this.expression;
        }
        set
        {
            this.expression = value;
            // The expression is recompiled on every assignment, so TryGetValue runs the text set
            // last. Until a value is set, compiledExpression is null.
            this.compiledExpression = Interpreter.InfixTransform(value);
        }
    }

    public override bool TryGetValue(IGame game, SimulationObject context, out float value)
    {
        if (context != null)
        {
            InterpreterContext interpreterContext = new InterpreterContext(context);
            object result = Interpreter.Execute(compiledExpression, interpreterContext);
            // Only a float result counts. Any other result type, or a null context, gives 0 and
            // false.
            if (result is float)
            {
                value = (float)Convert.ChangeType(result, typeof(float));
                return true;
            }
        }

        value = 0;
        return false;
    }
}
