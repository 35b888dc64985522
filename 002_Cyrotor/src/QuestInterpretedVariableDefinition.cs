/*
 * Evaluates a quest variable from an interpreter expression read from XML. The expression is
 * turned into tokens once, on the first Evaluate call, and kept in a field for reuse. With no
 * Target the expression runs once in a session with no simulation object, and the interpreter's
 * result is returned as it is. With a Target it runs once per wrapper found under that key, and
 * the float results are summed. Each run gets its own session from
 * QuestVariableDefinition.CreateSession, which is disposed in a finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Query.Xml;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using static Cyrotor.Unity.Simulation.Advanced.InterpreterContext;

public class QuestInterpretedVariableDefinition : QuestVariableDefinition
{
    /// <summary>
    /// Token form of Expression, cached. Once it is filled it is not rebuilt, so a later change to
    /// Expression is not picked up by this instance.
    /// </summary>
    [XmlIgnore]
    private object[] interpreterTokens;

    [XmlElement(Type = typeof(string), ElementName = "Expression")]
    public string Expression { get; set; }

    /// <summary>
    /// Key looked up in the targets dictionary passed to Evaluate. A null or empty value selects
    /// the single untargeted run.
    /// </summary>
    [XmlAttribute]
    public string Target { get; set; }

    /// <summary>
    /// With no Target, returns the raw interpreter result. With a Target, returns a boxed float sum
    /// when at least one target gave a float, and null otherwise, including when the key is missing
    /// or its collection is empty.
    /// </summary>
    public object Evaluate(Dictionary<StaticString, IEnumerable<SimulationObjectWrapper>> targets, IEnumerable<QuestVariable> variables)
    {
        if (this.interpreterTokens == null)
        {
            this.interpreterTokens = Interpreter.InfixTransform(this.Expression);
        }

        if (string.IsNullOrEmpty(this.Target))
        {
            // Because the simulation object is null, the expression sees only the registered quest
            // variables.
            InterpreterSession session = CreateSession(null, variables);
            try
            {
                return Interpreter.Execute(this.interpreterTokens, session.Context);
            }
            finally
            {
                session.Dispose();
            }
        }
        else
        {
            IEnumerable<SimulationObjectWrapper> targetObjects = null;
            if (targets.TryGetValue(this.Target, out targetObjects))
            {
                float value = 0f;
                bool hasFloatResult = false;
                // Example: three targets returning 2f, a non-float and 3f give 5f. The non-float
                // result is skipped, with a warning only in verbose mode.
                foreach (SimulationObjectWrapper target in targetObjects)
                {
                    InterpreterSession session = QuestVariableDefinition.CreateSession(target, variables);
                    try
                    {
                        object interpretedValue = Interpreter.Execute(this.interpreterTokens, session.Context);
                        // Only a boxed float counts, so a boxed int or double result is treated
                        // like a missing value.
                        if (interpretedValue is float)
                        {
                            value += (float)Convert.ChangeType(interpretedValue, typeof(float));
                            hasFloatResult = true;
                        }
                        else if (GameManager.Preferences.QuestVerboseMode)
                        {
                            Diagnostics.LogWarning("[Quest] InterpretedVar '{0}' didn't return a value on target {1}", new object[]
                            {
                                this.Expression,
                                target.Name
                            });
                        }
                    }
                    finally
                    {
                        session.Dispose();
                    }
                }
                // The flag tells a real sum of 0 apart from the case where no target produced a
                // float.
                if (hasFloatResult)
                {
                    if (GameManager.Preferences.QuestVerboseMode)
                    {
                        Diagnostics.LogWarning("[Quest] InterpretedVar '{0}' = {1}", new object[]
                        {
                            this.VarName,
                            value
                        });
                    }
                    return value;
                }
                return null;
            }
            else
            {
                // A missing key is logged as an error and ends in the null return below.
                Diagnostics.LogError("[Quest] Cannot find target(s) {0}", new object[]
                {
                    this.Target
                });
            }
        }
        return null;
    }
}
