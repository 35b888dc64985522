/*
 * An AI parameter whose value comes from an interpreter expression. The expression is turned into
 * tokens once, when it is assigned, and each GetValue call executes those tokens against the given
 * context. A result that is not a float is logged and read as 0.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;
using System.Xml.Serialization;

public class AIParameterInterpreterDefinition : IAIParameter<InterpreterContext>
{
    private string interpreterExpression;
    private object[] interpreterTokens;

    public string InterpreterExpression
    {
        get
        {
            return this.interpreterExpression;
        }
        // The tokens are rebuilt on every assignment, so GetValue always runs the latest
        // expression without parsing it again. Assigning the expression is the only way the tokens
        // get set.
        set
        {
            this.interpreterExpression = value;
            this.interpreterTokens = Interpreter.InfixTransform(value);
        }
    }

    public StaticString Name { get; set; }

    public float GetValue(InterpreterContext interpreterContext)
    {
        object result = Interpreter.Execute(this.interpreterTokens, interpreterContext);
        // A non-float result is not converted. It is reported with the expression text, and 0 is
        // returned so the caller still gets a usable number.
        if (!(result is float))
        {
            Diagnostics.LogError("The result of the interpreter expression {0} is not a float value.", new object[]
            {
                this.interpreterExpression
            });
            return 0f;
        }
        return (float)result;
    }

    public override string ToString()
    {
        return this.interpreterExpression;
    }
}
