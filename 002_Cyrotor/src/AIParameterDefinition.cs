/*
 * A constant AI parameter. GetValue ignores the interpreter context and returns the stored Value,
 * and ToString labels the value as a constant.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;
using System.Xml.Serialization;

public class AIParameterDefinition : IAIParameter<InterpreterContext>
{
    public StaticString Name { get; set; }
    public float Value { get; set; }
    public float GetValue(InterpreterContext interpreterContext)
    {
        return this.Value;
    }

    public override string ToString()
    {
        return string.Format("Constant: {0}", this.Value.ToString());
    }
}
